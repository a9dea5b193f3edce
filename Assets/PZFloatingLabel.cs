using UnityEngine;
using System.Collections;

/// <summary>
/// Sits on a dfLabel that the scene keeps hidden. Show puts the text over a point of the board,
/// then the label rises, fades out and hides again, as the points of a combo do.
/// </summary>
public class PZFloatingLabel : MonoBehaviour {
	public float duration = 1f;
	public float rise = 80f;

	/// <summary>
	/// position is in world space; it is turned into GUI units, whose y grows downwards, and the
	/// label is centred on it.
	/// </summary>
	public void Show(string text, Vector3 position) {
		dfLabel label = GetComponent<dfLabel>();
		Vector3 screenPoint = Camera.main.WorldToScreenPoint(position);
		Vector2 guiSize = label.GetManager().GetScreenSize();
		Vector3 start = new Vector3(screenPoint.x * guiSize.x / Screen.width - label.Width / 2f,
			(Screen.height - screenPoint.y) * guiSize.y / Screen.height - label.Height / 2f, 0f);
		label.Text = text;
		StopAllCoroutines();
		StartCoroutine(Float(label, start));
	}

	private IEnumerator Float(dfLabel label, Vector3 start) {
		label.IsVisible = true;
		for (float t = 0f; t < duration; t += Time.deltaTime) {
			label.RelativePosition = new Vector3(start.x, start.y - rise * t / duration, 0f);
			label.Opacity = 1f - t / duration;
			yield return null;
		}
		label.IsVisible = false;
	}
}
