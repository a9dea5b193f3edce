using UnityEngine;
using System.Collections;

/// <summary>
/// Spins the object one full turn around Z, then restores its exact starting rotation. This removes
/// the drift from frame-step rounding.
/// </summary>
public class BFRotateAnimator : MonoBehaviour {
	protected float lerpAmount = 1f;
	Quaternion originalRotation;
	
	public float AnimSpeed = 4f;

	protected IEnumerator Rotate () {		
		while (lerpAmount < 1f) {
			float delta = Time.deltaTime * AnimSpeed;
			lerpAmount += delta;
			if (lerpAmount >= 1f) {
				this.transform.rotation = originalRotation;
			} else {
				this.transform.Rotate(0f,0f,360f * delta);
			}
			yield return 0;
		}
	}

	/// <summary>
	/// A call during a spin keeps the saved starting rotation and starts the turn over in place of
	/// the running one.
	/// </summary>
	public void AnimatedRotate () {
		if (lerpAmount >= 1f) originalRotation = transform.rotation;
		StopAllCoroutines();
		lerpAmount = 0f;
		StartCoroutine(Rotate());
	}
}
