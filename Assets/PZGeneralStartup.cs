/*
 * Initialises the BFFacebook and PZGardeFenMgr singletons at startup. Once level 2 is unlocked, it
 * either offers FB coins or logs in, unless a login was declined before.
 */
using UnityEngine;

public class PZGeneralStartup : MonoBehaviour {
	// Use this for initialization
	void Start () {
		BFFacebook.SharedInstance.Init();
		PZGardeFenMgr.SharedInstance.Init();
		
		if (PlayerPrefs.GetInt("CancelFBLogin") == 0 && BFPlayer.Instance.hasUnlockedLevel(2)) {
			if (!BFFacebook.SharedInstance.AlreadyCollectedFBCoins()) {
				BFScenesManager.SharedInstance.OpenFBMessage();
			} else {
				BFFacebook.SharedInstance.Login(OnFBLogin);
			}
		} 
	}
	
	private void OnFBLogin () {
		if(!FB.IsLoggedIn){
			// Stored as 1 so later startups skip the prompt; a missing key reads as 0.
			PlayerPrefs.SetInt("CancelFBLogin",1);
		}
	}
	
}
