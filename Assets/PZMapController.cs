/*
 * On each delayed enable, it either starts level 1 at once for a player without level 2 or plays
 * the puzzle_map music. It forwards avatar and lock requests to the scroll panel's
 * PZMapScrollerController.
 */
using UnityEngine;

public class PZMapController : BFGUIController {
	public dfScrollPanel ScrollPanel;
	private bool hasPlayedLvl1;
	public bool autoEnterNextNode;
	
	protected override void OnDelayedEnabled () {
		// Ensure the game is not paused
		Time.timeScale = 1f;
		// hasPlayedLvl1 lives only in this instance, so after the first enable the music branch is
		// taken even if level 2 is still locked.
		if (hasPlayedLvl1 || BFPlayer.Instance.hasUnlockedLevel(2)) {
        	audio.clip = (AudioClip)Resources.Load("Music/puzzle_map",typeof(AudioClip));
			audio.Play();	
			hasPlayedLvl1 = true;
		} else {
			BFPlayer.Instance.currentLevel = 1;
			BFScenesManager.SharedInstance.EnterGameplay();	
			hasPlayedLvl1 = true;
		}
	}
	
	public void TemporalLockNode () {
		ScrollPanel.GetComponent<PZMapScrollerController>().TemporalLockNode();
	}
	
	public void UpdateAvatarPosition () {
		
		if (gameObject.activeInHierarchy) {
			Invoke("UpdateAvatar", 0.1f);
		}
		
		Invoke("OpenOffer", 0.1f);
		
	}
	
	private void UpdateAvatar () {
		ScrollPanel.GetComponent<PZMapScrollerController>().UpdateAvatarPosition();
    	
	}
	
	public void ForceUpdateAvatar () {
		ScrollPanel.GetComponent<PZMapScrollerController>().FinishAvatarUpdating();
	}
	
	
	
	
	private void OpenOffer() {
		if (BFScenesManager.SharedInstance.isGameplayOn) return;
		
		// Both popups can open from one call. The offer needs at least 5 retries with no energy,
		// and the offline warning shows only once, kept in PlayerPrefs.
		if (BFPlayer.Instance.levelRetries >= 5 && BFPlayer.Instance.energy == 0) {
			BFScenesManager.SharedInstance.OpenOffer();
		}
		
		if (!BFCloud.SharedInstance.isOnline() && !this.hasShownCloudWarningOnce()) {
			this.setHasShownCloudWarningOnce (true);
			BFScenesManager.SharedInstance.OpenMessagePopup ("Ooops!", Language.Get("IcloudOffline"));
		}
	}
	public bool hasShownCloudWarningOnce () {
		return PlayerPrefs.GetInt("hasShownCloudWarningOnce") == 1;
	}
	
	private void setHasShownCloudWarningOnce(bool enabled) {
        PlayerPrefs.SetInt("hasShownCloudWarningOnce", enabled ? 1 : 0);
        PlayerPrefs.Save();
    }
}
