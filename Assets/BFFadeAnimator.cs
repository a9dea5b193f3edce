/*
 * Fades the alpha of the SpriteRenderer's material between 1 and 0 in a coroutine, optionally
 * after a delay. It can destroy the object when a fade-out ends. The fade methods reset the shared
 * from, to, lerpAmount and delay fields and stop any running fade before starting Fade again.
 */
using UnityEngine;
using System.Collections;

public class BFFadeAnimator : MonoBehaviour {

	public float AnimSpeed	= 3f;
	
	protected float from	= 1f;
	protected float to;
    /// <summary>
    /// Starts at 1, so Fade changes nothing until AnimatedFadeOut or AnimatedFadeIn resets it to 0.
    /// </summary>
    protected float lerpAmount = 1f;

    public float delay = 0f;
	
	protected bool hasToDestroyOnEnd = false;

	protected IEnumerator Fade() {
		
		while(delay > 0) {
        	delay -= Time.deltaTime;
        	yield return 0;
		}
		
		SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		
		while (lerpAmount < 1) {     
			// With AnimSpeed 3, a fade lasts about a third of a second. Mathf.Lerp clamps the last
			// step, where lerpAmount passes 1.
			lerpAmount += Time.deltaTime*AnimSpeed;
			Color newColor = spriteRenderer.material.color;             
			newColor.a = Mathf.Lerp(from, to, lerpAmount);             
			spriteRenderer.material.color = newColor;
			yield return 0;      
		}
		
		if(hasToDestroyOnEnd) {
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// If a destroy-on-end fade is cut short by disabling, the object is destroyed at once.
	/// </summary>
	public void OnDisable() {
		if(hasToDestroyOnEnd) {
			StopAllCoroutines();
			Destroy(gameObject);
		}
	}
	
	
	public void AnimatedFadeOut (bool destroyOnEnd) {
        delay = 0f;
        lerpAmount = 0f;
        from = 1f;
        to = 0f;
		hasToDestroyOnEnd = destroyOnEnd;
        StopAllCoroutines();
        StartCoroutine(Fade());
	}
	
	public void AnimatedFadeIn () {
		
		AnimatedFadeIn(0f);
	}
	
	public void AnimatedFadeIn (float _delay) {
        SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();  
        Color tempColor = spriteRenderer.material.color;
        tempColor.a = 0f;
        spriteRenderer.material.color = tempColor;
		
        delay = _delay;

        lerpAmount = 0f;
        from = 0f;
        to = 1f;
            
        StopAllCoroutines();
        StartCoroutine(Fade());
	}
}
