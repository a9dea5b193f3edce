/*
 * After each arrival, lerpAmount climbs from 1 to 1.5 as a pause, then resets to 0, replaying the
 * same move.
 */
using UnityEngine;

public class BFMoveLoopAnimator : BFMoveAnimator {
	
	protected override void Update () {
		if (lerpAmount >= 1f) {
			if (lerpAmount < 1.5f) {
    			lerpAmount += Time.deltaTime * AnimSpeed;
    		} else {
    			lerpAmount = 0f;
    		}
		}
		
		base.Update();
	}
}
