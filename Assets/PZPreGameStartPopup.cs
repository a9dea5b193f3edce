/*
 * Shows the level's opening message with its move limit, worded for a boss fight when any enabled
 * boss is a major boss and for minions otherwise. Awake shifts the tweens by the scenes manager's
 * vertical offset. When the tween finishes, the popup closes and tells the board the pre-game
 * start is done.
 */
using UnityEngine;

public class PZPreGameStartPopup : MonoBehaviour {
	public dfTweenGroup tween;
	public dfLabel label;

	public void Init (PZLevel level) {
		if ((level.Boss1Enabled() && level.boss1.isMajorBoss) ||
			(level.Boss2Enabled() && level.boss2.isMajorBoss) ||
			(level.Boss3Enabled() && level.boss3.isMajorBoss)) 
		{
			label.Text = Language.Get("PreStartBoss1") + " " + level.maxMoves + " " + Language.Get("PreStartBoss2");
		} else {	
			label.Text = Language.Get("PreStartMinion1") + " " + level.maxMoves + " " + Language.Get("PreStartMinion2");
		}
	}

	void OnEnable () {
		tween.Play ();
	}

	public void FinishedTween () {
		BFScenesManager.SharedInstance.PopControl (GetComponent<dfPanel>());
		PZBoardController.Instance ().FinishedPreGameStart ();
	}

	void Awake() {
		var scenesManager = BFScenesManager.SharedInstance;
		foreach(dfTweenVector3 vectorTween in tween.Tweens) {
			vectorTween.StartValue = new Vector3(vectorTween.StartValue.x, vectorTween.StartValue.y + scenesManager.getDY(), vectorTween.StartValue.z);
			vectorTween.EndValue = new Vector3(vectorTween.EndValue.x, vectorTween.EndValue.y + scenesManager.getDY(), vectorTween.EndValue.z);
		}
	}
}
