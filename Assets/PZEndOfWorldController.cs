/*
 * Gives UI events a handler that opens the scenes manager's no-more-nodes popup.
 */
using UnityEngine;

public class PZEndOfWorldController : MonoBehaviour {

	public void OpenPopup() {
		BFScenesManager.SharedInstance.OpenNoMoreNodes();
	}
}
