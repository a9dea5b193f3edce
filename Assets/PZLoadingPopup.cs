/*
 * Spins the assigned sprite by -8 degrees around z every physics step.
 */
using UnityEngine;

public class PZLoadingPopup : MonoBehaviour {

	public dfSprite spiner;

	void FixedUpdate () {
		spiner.transform.Rotate(0,0,-8f);
	}
}
