// Stand-in for Daikon Forge GUI's dfControl, the base of every DFGUI control (not DFGUI itself).
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Mouse or touch data handed to a control. Position is in screen pixels, origin bottom-left, as
/// Input.mousePosition. A handler that consumes the event calls Use(), which stops the bubbling.
/// </summary>
public class dfMouseEventArgs {
	public Vector2 Position { get; private set; }
	public bool Used { get; private set; }
	public dfMouseEventArgs(Vector2 position) { Position = position; }
	public void Use() { Used = true; }
}

public class dfTouchEventArgs : dfMouseEventArgs {
	public dfTouchEventArgs(Vector2 position) : base(position) { }
}

/// <summary>
/// A GUI control in GUI units (y grows downward). Child controls are the dfControls of the child
/// GameObjects; their order is ZOrder, kept as 0..n-1 inside a parent control. Down, move and up
/// events bubble to the parent until used (see dfInputManager).
/// </summary>
public class dfControl : MonoBehaviour {
	[SerializeField] protected Vector3 relativePosition;
	[SerializeField] protected Vector2 size;
	[SerializeField] protected int zindex;
	[SerializeField] protected bool isVisible = true;
	[SerializeField] protected bool isEnabled = true;
	[SerializeField] protected float opacity = 1f;
	[SerializeField] protected Color32 color = new Color32(255, 255, 255, 255);

	public dfControl Parent {
		get { Transform p = transform.parent; return p == null ? null : p.GetComponent<dfControl>(); }
	}

	/// <summary>Position of the top-left corner relative to the parent control.</summary>
	public Vector3 RelativePosition {
		get { return relativePosition; }
		set { relativePosition = value; }
	}

	/// <summary>Position relative to the top-left of the GUI (the parent chain summed).</summary>
	public Vector3 GetAbsolutePosition() {
		dfControl p = Parent;
		return p == null ? relativePosition : p.GetAbsolutePosition() + relativePosition;
	}

	public Vector2 Size {
		get { return size; }
		set {
			value = new Vector2(Mathf.Max(0f, value.x), Mathf.Max(0f, value.y));
			if (value == size) return;
			size = value;
			Invalidate();
		}
	}
	public float Width { get { return size.x; } set { Size = new Vector2(value, size.y); } }
	public float Height { get { return size.y; } set { Size = new Vector2(size.x, value); } }

	/// <summary>
	/// Draw order. Inside a parent control, setting it moves this control to that place among its
	/// siblings (clamped), and the siblings are renumbered 0..n-1; a top-level control keeps the value.
	/// </summary>
	public int ZOrder {
		get { return zindex; }
		set {
			dfControl p = Parent;
			if (p == null) { zindex = value; return; }
			List<dfControl> list = p.Controls;
			list.Remove(this);
			list.Insert(Mathf.Clamp(value, 0, list.Count), this);
			p.renumber(list);
		}
	}

	/// <summary>Own flag, and every parent control's.</summary>
	public bool IsVisible {
		get { dfControl p = Parent; return isVisible && (p == null || p.IsVisible); }
		set {
			if (value == isVisible) return;
			isVisible = value;
			Invalidate();
		}
	}
	public void Show() { IsVisible = true; }
	public void Hide() { IsVisible = false; }

	/// <summary>Own flag and Behaviour.enabled, and every parent control's.</summary>
	public bool IsEnabled {
		get { dfControl p = Parent; return isEnabled && enabled && (p == null || p.IsEnabled); }
		set {
			if (value == isEnabled) return;
			isEnabled = value;
			OnIsEnabledChanged();
		}
	}
	public void Enable() { IsEnabled = true; }
	public void Disable() { IsEnabled = false; }

	public float Opacity {
		get { return opacity; }
		set { opacity = Mathf.Clamp01(value); }
	}

	public Color32 Color {
		get { return color; }
		set { color = value; }
	}

	/// <summary>The child controls in ZOrder (a fresh list).</summary>
	public List<dfControl> Controls {
		get {
			Transform t = transform;
			return GetComponentsInChildren<dfControl>(true).Where(c => c.transform.parent == t).OrderBy(c => c.zindex).ToList();
		}
	}

	/// <summary>Instantiates the prefab and adds its control as the last child.</summary>
	public dfControl AddPrefab(GameObject prefab) {
		GameObject go = (GameObject)Instantiate(prefab);
		dfControl control = go.GetComponent<dfControl>();
		AddControl(control);
		return control;
	}

	public void AddControl(dfControl child) {
		List<dfControl> list = Controls;
		list.Remove(child);
		child.transform.parent = transform;
		list.Add(child);
		renumber(list);
	}

	/// <summary>Detaches a child control (its GameObject leaves this one); it is not destroyed.</summary>
	public void RemoveControl(dfControl child) {
		if (child == null || child.transform.parent != transform) return;
		child.transform.parent = null;
		renumber(Controls);
	}

	/// <summary>Asks the parent to lay its children out again (size or visibility changed).</summary>
	public void Invalidate() {
		dfControl p = Parent;
		if (p != null) p.OnControlsChanged();
	}

	public dfGUIManager GetManager() {
		dfGUIManager m = GetComponentInParent<dfGUIManager>();
		return m != null ? m : (dfGUIManager)FindObjectOfType(typeof(dfGUIManager));
	}

	void renumber(List<dfControl> list) {
		for (int i = 0; i < list.Count; i++) list[i].zindex = i;
		OnControlsChanged();
	}

	public virtual void OnEnable() { Invalidate(); }
	public virtual void OnDisable() { Invalidate(); }

	protected internal virtual void OnControlsChanged() { }
	protected internal virtual void OnIsEnabledChanged() { }

	protected internal virtual void OnMouseEnter(dfMouseEventArgs args) { }
	protected internal virtual void OnMouseLeave(dfMouseEventArgs args) { }

	protected internal virtual void OnMouseDown(dfMouseEventArgs args) {
		dfControl p = Parent;
		if (!args.Used && p != null) p.OnMouseDown(args);
	}

	protected internal virtual void OnMouseMove(dfMouseEventArgs args) {
		dfControl p = Parent;
		if (!args.Used && p != null) p.OnMouseMove(args);
	}

	protected internal virtual void OnMouseUp(dfMouseEventArgs args) {
		dfControl p = Parent;
		if (!args.Used && p != null) p.OnMouseUp(args);
	}

	/// <summary>Raises the dfEventBinding "Click" of this control.</summary>
	protected internal virtual void OnClick(dfMouseEventArgs args) {
		dfEventBinding.Raise(this, "Click", this, args);
	}
}
