using UnityEngine;

/// <summary>
/// Short message over the board, such as a combo or the shuffle. It closes itself when its tween
/// ends; the scene binds the tween's end to FinishedTween.
/// </summary>
public class PZAnnouncementPopup : MonoBehaviour {
	public dfLabel label;
	public dfTweenComponentBase tween;

	public void Init(int comboCounter) {
		Init(Language.Get("Combo") + " x" + comboCounter);
	}

	public void Init(string text) {
		label.Text = text;
		tween.Play();
	}

	public void FinishedTween() {
		BFScenesManager.SharedInstance.PopControl(GetComponent<dfPanel>());
	}
}
