/*
 * A coroutine to run with StartCoroutine: it scales to newScale, waits one animation length,
 * scales back to originalScale, then waits again.
 */
using UnityEngine;
using System.Collections;

public class BFScaleUpDownAnimator : BFScaleAnimator {	
	public IEnumerator ScaleUpDownTo (Vector2 newScale, Vector2 originalScale) {
		AnimatedScaleTo(newScale);
		yield return new WaitForSeconds(1/AnimSpeed);
		AnimatedScaleTo(originalScale);
		yield return new WaitForSeconds(1/AnimSpeed);
	}
}
