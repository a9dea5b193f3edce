/*
 * Base for background cells on the board grid that fire when triggered, for example to clear lines
 * or a color, and that can animate in and out. Subclasses read the r and c grid fields and
 * override TriggerOn. AnimateDestroy shrinks the cell and then removes its GameObject.
 */
using UnityEngine;
using System.Collections;

public class PZLevelBgCell : MonoBehaviour {
	/// <summary>
	/// Default delay value; the swapper subclass resets it to zero in Start.
	/// </summary>
	public float triggerTime = 0.3f;
	
	public bool readyToClear;
	
	public int r;
	public int c;
	
	/// <summary>
	/// Block type that the color-clearing cell removes across the board.
	/// </summary>
	public LevelBlockType clearedType;
	
	public BgCellType type;
	
	public PZLevelBgCell() {
	}
	
	public virtual void TriggerOn(PZBoardController board)
	{
		
	}
	
	public void AnimateSpawn()
	{
		GetComponent<SpriteRenderer>().enabled = true;
		
		BFRotateAnimator rotateAnimator = GetComponent<BFRotateAnimator>();
		if (rotateAnimator) {
			rotateAnimator.AnimatedRotate();
		}
		
		BFScaleUpDownAnimator scaleUpDownAnimator = GetComponent<BFScaleUpDownAnimator>();
		if (scaleUpDownAnimator) {
			// Pops to 1.5 times the current scale and back to it; a scale of 1 grows to 1.5 and
			// returns to 1.
			Vector2 bigSize = transform.localScale;
			bigSize *= 1.5f;
			StartCoroutine(scaleUpDownAnimator.ScaleUpDownTo(bigSize, transform.localScale));
		}
	}

    protected IEnumerator AnimateDestroy()
    {
        BFScaleUpDownAnimator scaleComp = GetComponent<BFScaleUpDownAnimator>();

        if (scaleComp)
        {
            scaleComp.AnimatedScaleEasyInTo(transform.localScale * 0.1f);
        }

        // The GameObject is destroyed after 0.25 seconds even when there is no scale animator.
        yield return new WaitForSeconds(0.25f);

        Object.Destroy(gameObject);
    }
}
