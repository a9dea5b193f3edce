/*
 * Moves its GameObject toward 2D targets at AnimSpeed units per second, with optional ease-in,
 * ease-out or a short overshoot bounce at the end. When idle, the AnimatedMove calls start a move
 * at once; while a move runs, they queue the target. Update plays the current move, then pops
 * queued targets one by one, then runs the bounce. Each call returns an estimated duration in
 * seconds.
 */
using UnityEngine;
using System.Collections;

public class BFMoveAnimator : MonoBehaviour {

	protected float lerpAmount = 1f;
	protected Vector3 startPos;
	protected Vector3 endPos;
	protected Vector3 direction;
	protected bool easyIn;
	protected bool easyOut;
	protected bool bounce;
	private float totalDistance;
	public float delay;
	
	public float AnimSpeed = 3f;
	public bool playSfxOnEnd;
	
	private ArrayList movesQueue;
	
	protected virtual void Update () {
		if (delay > 0) {
			delay -= Time.deltaTime;
			return;
		}
		if (lerpAmount < 1f && totalDistance > 0.0001f) {
			// Dividing by distance keeps the speed fixed: 6 units at AnimSpeed 3 takes 2 seconds,
			// matching what the callers return. lerpAmount may pass 1 on the last frame, and
			// Vector3.Lerp clamps it.
			lerpAmount += Time.deltaTime * AnimSpeed / totalDistance;
			
			float coeficiente = lerpAmount;
			if (easyIn) {
				coeficiente = Mathf.Pow(lerpAmount, 1.5f);
			} else if (easyOut) {
				coeficiente = Mathf.Pow(lerpAmount, 0.5f);
			}
			
			gameObject.transform.position = Vector3.Lerp(startPos, endPos, coeficiente);
			

		
		} else if (movesQueue != null && movesQueue.Count > 0) {
			if (playSfxOnEnd) PlaySfx();
			
			// Queued targets are Vector2, so endPos gets z 0. The easing flags of the previous
			// move carry over.
			Vector2 pos = (Vector2)movesQueue[0];
			movesQueue.RemoveAt(0);
			startPos =  gameObject.transform.position;
			endPos = pos;
			lerpAmount = 0f;
			
			totalDistance = Vector2.Distance(startPos, endPos);
			direction = Vector3.Normalize(endPos - startPos) * 0.25f;
		
		} else if (bounce && lerpAmount < 2f){ 
			if (playSfxOnEnd) {
				PlaySfx();
				playSfxOnEnd = false;
			}
			
			// The bounce runs lerpAmount from 1 to 2 at AnimSpeed per second, whatever the
			// distance.
			lerpAmount += Time.deltaTime * AnimSpeed;
			
			float coeficiente = Mathf.Clamp01(lerpAmount - 1f);
			coeficiente = Bounce(coeficiente);
		
			gameObject.transform.position = endPos + direction * coeficiente;
			
			
		} else {
			if (playSfxOnEnd) {
				PlaySfx();
				playSfxOnEnd = false;
			}
		}
		
		
	}
	
	private void PlaySfx () {
		PZBoardController.Instance().PlayBlockFall();
	}
	
	/// <summary>
	/// While a move runs, the target is queued and the estimate is measured from the current
	/// position, not from earlier queued targets.
	/// </summary>
	public float AnimatedMoveTo (Vector2 newPos) {
		if (lerpAmount < 1f) {
			if (movesQueue == null) movesQueue = new ArrayList();
			movesQueue.Add(newPos);
			return Vector2.Distance(gameObject.transform.position, newPos) / AnimSpeed;
		}
		
		startPos =  gameObject.transform.position;
		endPos = newPos;
		
		lerpAmount = 0f;
		easyIn = false;
		bounce = false;
		easyOut = false;
		
		totalDistance = Vector2.Distance(startPos, endPos);
		
		return totalDistance / AnimSpeed;
	}
	
	public float AnimatedMoveEasyInTo (Vector2 newPos) {
		if (lerpAmount < 1f) {
			if (movesQueue == null) movesQueue = new ArrayList();
			movesQueue.Add(newPos);
			return Vector2.Distance(gameObject.transform.position, newPos) / AnimSpeed;
		}
		
		startPos =  gameObject.transform.position;
		endPos = newPos;
		
		lerpAmount = 0f;
		easyIn = true;
		bounce = false;
		easyOut = false;
		
		totalDistance = Vector2.Distance(startPos, endPos);
		
		return totalDistance / AnimSpeed;
	}
	
	public float AnimatedMoveEasyOutTo (Vector2 newPos) {
		if (lerpAmount < 1f) {
			if (movesQueue == null) movesQueue = new ArrayList();
			movesQueue.Add(newPos);
			return Vector2.Distance(gameObject.transform.position, newPos) / AnimSpeed;
		}
		
		startPos =  gameObject.transform.position;
		endPos = newPos;
		
		lerpAmount = 0f;
		easyIn = false;
		bounce = false;
		easyOut = true;
		
		totalDistance = Vector2.Distance(startPos, endPos);
		
		return totalDistance / AnimSpeed;
	}
	
	/// <summary>
	/// bounce is set before the queue check, so a queued call also turns on the bounce, which runs
	/// after the last queued move.
	/// </summary>
	public float AnimatedMoveBounceTo (Vector2 newPos) {
		bounce = true;
		if (lerpAmount < 1f) {
			if (movesQueue == null) movesQueue = new ArrayList();
			movesQueue.Add(newPos);
			return (2f + Vector2.Distance(gameObject.transform.position, newPos)) / AnimSpeed;
		}
		
		startPos =  gameObject.transform.position;
		endPos = newPos;
		
		direction = Vector3.Normalize(endPos - startPos) * 0.25f;
		
		lerpAmount = 0f;
		easyIn = true;
		easyOut = false;
		
		totalDistance = Vector2.Distance(startPos, endPos);
		
		return (2f + totalDistance) / AnimSpeed;
	}
	
	/// <summary>
	/// One sine period over t in 0..1. The object goes out to the full offset (0.25 units past the
	/// target at t=0.25), comes back through zero, then goes half as far behind (0.125 units at
	/// t=0.75).
	/// </summary>
	private float Bounce (float t) {
		float v = Mathf.Sin(t * Mathf.PI * 2);
		if (v < 0) v /= 2;
		return v;
	}
}
