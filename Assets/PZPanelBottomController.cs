/*
 * Re-raises player changes as onHUDChanged while enabled, and asks the player to refresh
 * consumables roughly once a second.
 */
using UnityEngine;
using System;
using BFObjectExtensions;

public class PZPanelBottomController : MonoBehaviour {
	public event Action onHUDChanged;

	float triggerCounter = 0.0f;

	void FixedUpdate() {
		triggerCounter += Time.deltaTime;
		// The counter resets to zero instead of subtracting 1, so any overshoot is dropped.
		if (triggerCounter>= 1.0f) {
			triggerCounter = 0.0f;
			BFPlayer.Instance.refreshConsumables();
		}
	}

	public void OnEnable () {
		BFPlayer.Instance.onPlayerChanged += onPlayerChanged;
		Invoke ("onPlayerChanged", 0.1f);
	}

	public void OnDisable () {
		BFPlayer.Instance.onPlayerChanged -= onPlayerChanged;
	}

	void onPlayerChanged() {
		this.Changed (onHUDChanged);
	}
}
