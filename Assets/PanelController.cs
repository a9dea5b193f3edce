/*
 * Flips the target control's enabled flag and sets IsVisible to match it.
 */
using UnityEngine;

public class PanelController : MonoBehaviour {
	public dfControl targetPanel;
	
	public void ToggleVisibility () {
		targetPanel.enabled = !targetPanel.enabled;
		if (!targetPanel.enabled) {
			targetPanel.IsVisible = false;
		} else {
			targetPanel.IsVisible = true;
		}
	}
}
