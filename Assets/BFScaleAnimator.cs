/*
 * Animates localScale toward a 2D target scale and keeps z. The three AnimatedScale calls differ
 * only in easing, and each restarts from the current scale.
 */
using UnityEngine;

public class BFScaleAnimator : MonoBehaviour {
		
	private Vector3 startScale;
	private Vector3 endScale;
	private float lerpAmount = 1f;
	private bool easyIn;
	private bool easyOut;
	
	public float AnimSpeed = 3f;
	
	// Use this for initialization
	void Start () {	}
	
	// Update is called once per frame
	void Update () {
		if (lerpAmount < 1f) {
			// lerpAmount grows by AnimSpeed per second, so every change takes 1/AnimSpeed seconds
			// (a third of a second at 3) whatever its size. easyIn uses t^1.5 and easyOut t^0.5.
			lerpAmount += Time.deltaTime * AnimSpeed;
			
			float coeficiente = lerpAmount;
			if (easyIn) {
				coeficiente = Mathf.Pow(lerpAmount, 1.5f);
			} else if (easyOut) {
				coeficiente = Mathf.Pow(lerpAmount, 0.5f);
			}
			
			transform.localScale = Vector3.Lerp(startScale, endScale, coeficiente);
			
		}
	}
	
	public void AnimatedScaleTo (Vector2 newScale) {
		startScale =  gameObject.transform.localScale;
		endScale = new Vector3(newScale.x,newScale.y,startScale.z);
		lerpAmount = 0f;
		easyIn = false;
		easyOut = false;
	}
	
	public void AnimatedScaleEasyInTo (Vector2 newScale) {
		startScale =  gameObject.transform.localScale;
		endScale = new Vector3(newScale.x,newScale.y,startScale.z);	
		easyIn = true;
		easyOut = false;
		lerpAmount = 0f;
	}
	
	public void AnimatedScaleEasyOutTo (Vector2 newScale) {
		startScale =  gameObject.transform.localScale;
		endScale = new Vector3(newScale.x,newScale.y,startScale.z);
		easyIn = false;
		easyOut = true;
		lerpAmount = 0f;
	}
}
