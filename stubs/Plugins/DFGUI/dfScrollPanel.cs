// Stand-in for Daikon Forge GUI's dfScrollPanel (not DFGUI itself).
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Panel whose children scroll: ScrollPosition is how far the content is scrolled (y downward),
/// kept between 0 and the content's extent minus the panel's size; scrolling moves the children.
/// With AutoLayout the visible children are stacked top-down in ZOrder. The panel tracks the
/// pressed mouse (isMouseDown); scrollMomentum, set by a drag, keeps it gliding after release,
/// slowing down until it stops or meets an edge.
/// </summary>
public class dfScrollPanel : dfControl {
	public bool AutoLayout;
	[SerializeField] protected Vector2 scrollPosition;
	protected Vector2 scrollMomentum;
	protected bool isMouseDown;

	public Vector2 ScrollPosition {
		get { return scrollPosition; }
		set {
			Vector2 max = maxScroll();
			value = new Vector2(Mathf.Clamp(value.x, 0f, max.x), Mathf.Clamp(value.y, 0f, max.y));
			Vector2 delta = value - scrollPosition;
			if (delta == Vector2.zero) return;
			scrollPosition = value;
			if (AutoLayout) {
				layout();
				return;
			}
			foreach (dfControl c in Controls) c.RelativePosition -= new Vector3(delta.x, delta.y, 0f);
		}
	}

	Vector2 maxScroll() {
		float right = 0f, bottom = 0f;
		foreach (dfControl c in Controls) {
			if (!c.gameObject.activeSelf || !c.IsVisible) continue;
			right = Mathf.Max(right, c.RelativePosition.x + c.Width);
			bottom = Mathf.Max(bottom, c.RelativePosition.y + c.Height);
		}
		return new Vector2(Mathf.Max(0f, right + scrollPosition.x - Width), Mathf.Max(0f, bottom + scrollPosition.y - Height));
	}

	void layout() {
		float y = 0f;
		foreach (dfControl c in Controls) {
			if (!c.gameObject.activeSelf || !c.IsVisible) continue;
			c.RelativePosition = new Vector3(-scrollPosition.x, y - scrollPosition.y, c.RelativePosition.z);
			y += c.Height;
		}
	}

	protected internal override void OnControlsChanged() {
		if (AutoLayout) layout();
	}

	void Update() {
		if (isMouseDown || scrollMomentum == Vector2.zero) return;
		float frames = Time.deltaTime * 60f;
		if (frames <= 0f) return;
		Vector2 before = scrollPosition;
		ScrollPosition += scrollMomentum * frames;
		Vector2 moved = scrollPosition - before;
		scrollMomentum *= Mathf.Pow(0.9f, frames);
		// An edge stops the glide along its axis.
		if (Mathf.Abs(moved.x) < 0.01f) scrollMomentum.x = 0f;
		if (Mathf.Abs(moved.y) < 0.01f) scrollMomentum.y = 0f;
		if (scrollMomentum.magnitude < 0.1f) scrollMomentum = Vector2.zero;
	}

	protected internal override void OnMouseDown(dfMouseEventArgs args) {
		isMouseDown = true;
		scrollMomentum = Vector2.zero;
		base.OnMouseDown(args);
	}

	protected internal override void OnMouseUp(dfMouseEventArgs args) {
		isMouseDown = false;
		base.OnMouseUp(args);
	}
}
