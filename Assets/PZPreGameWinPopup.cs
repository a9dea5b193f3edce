/*
 * Plays its tween when enabled, then closes and tells the board the pre-game win finished.
 */
using UnityEngine;

public class PZPreGameWinPopup : MonoBehaviour {

	public dfTweenComponentBase tween;

	void OnEnable () {
		tween.Play ();
	}

	public void FinishedTween () {
		BFScenesManager.SharedInstance.PopControl (GetComponent<dfPanel>());
		PZBoardController.Instance ().FinishedPreGameWin ();
	}
}
