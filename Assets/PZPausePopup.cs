/*
 * Freezes game time by setting Time.timeScale to 0 while the popup is enabled and restores 1 when
 * it is disabled. Restart needs energy above 0, otherwise the no-energy popup opens. Quit leaves
 * gameplay for the board's level.
 */
using UnityEngine;

public class PZPausePopup : MonoBehaviour {

	void OnEnable(){
		Time.timeScale = 0;
	}

	void OnDisable(){
		Time.timeScale = 1f;
	}

	public void Restart(){
		if (BFPlayer.Instance.energy > 0){
			GetComponent<BFManagedControl>().CloseTweenEnded();
			PZBoardController.Instance().ReStartLevel();
		} else {
			BFScenesManager.SharedInstance.OpenNoMoreEnergyPopup();
		}
	}

	public void Quit(){
		GetComponent<BFManagedControl>().CloseTweenEnded();
		BFScenesManager.SharedInstance.LeaveGameplay(PZBoardController.Instance().level);
	}

	public void Continue(){
		GetComponent<BFManagedControl>().ClosePanel();
	}
}
