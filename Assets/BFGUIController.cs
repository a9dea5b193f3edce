/*
 * After each enable, a coroutine started by name waits 0.1 seconds of game time and then calls
 * OnDelayedEnabled, which subclasses override.
 */
using UnityEngine;
using System.Collections;

public class BFGUIController : MonoBehaviour {
	
	void OnEnable () {
		
		StartCoroutine("OnDelayedEnabledCoroutine");
	}
		
	protected IEnumerator OnDelayedEnabledCoroutine () {
		yield return new WaitForSeconds(0.1f);
		OnDelayedEnabled();
	}
	
	protected virtual void OnDelayedEnabled () {}
	
}
