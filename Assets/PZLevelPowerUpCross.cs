/*
 * Power-up cell that clears the full row and column through its position and plays a cross-shaped
 * effect. A sound and starline particles start at once, and 0.15 seconds later two fade strips
 * appear, one turned 90 degrees, then grow and fade. After another 0.4 seconds the cell shrinks
 * away and the strips are destroyed.
 */
using UnityEngine;
using System.Collections;

public class PZLevelPowerUpCross : PZLevelBgCell {
	public GameObject fxFadeStrip;
	public GameObject particleStarlineCross;
	
	public PZLevelPowerUpCross() {
	}
	
	public override void TriggerOn(PZBoardController board)
	{
		// The coroutine runs until its first wait before the loop starts, so the sound and
		// starline begin before any block is cleared. The center cell is cleared by both calls.
		StartCoroutine(ShowFxThenDestroyOn(board));
		for (int i = 0; i < PZBoardController.DIM; i++) {
			board.ClearBlockAt(i, r);
			board.ClearBlockAt(c, i);
		}
	}
	
	private IEnumerator ShowFxThenDestroyOn(PZBoardController board)
	{
		board.tile3Audio.PlayOneShot (board.tile3Audio.clip);
		
		//Do the particleStarline
		particleStarlineCross.GetComponent<ParticleStarlineCross>().Play();
		
		yield return new WaitForSeconds(0.15f);
		//Do the fadeStrip for vertical
		GameObject fadeStrip = Instantiate(fxFadeStrip, board.transform.position, board.transform.rotation) as GameObject;
		// Strip scale becomes base times adjustScale times 0.75, then animates to 2.5 times in x
		// and 2 times in y. With base 1 and adjustScale 1, x grows from 0.75 to 1.875 and y to
		// 1.5.
		fadeStrip.transform.localScale *= board.adjustScale;
		fadeStrip.transform.parent = board.transform;
		
		// The strip is parented to the board and then moved onto this cell.
		fadeStrip.transform.position = transform.position;
		fadeStrip.transform.Rotate(0.0f, 0.0f, 90.0f);
		fadeStrip.transform.localScale *= 0.75f;
		
		fadeStrip.GetComponent<SpriteRenderer>().color = new Color(1.0f, 0.9f, 0.5f, 1.0f);
		fadeStrip.GetComponent<BFScaleAnimator>().AnimatedScaleTo(new Vector2(2.5f * fadeStrip.transform.localScale.x, 2.0f * fadeStrip.transform.localScale.y));
		fadeStrip.GetComponent<BFFadeAnimator>().AnimatedFadeOut(false);
		
		//Do the fadeStrip for Horizontal
		GameObject fadeStrip2 = Instantiate(fxFadeStrip, board.transform.position, board.transform.rotation) as GameObject;
		fadeStrip2.transform.localScale *= board.adjustScale;
		fadeStrip2.transform.parent = board.transform;
		
		fadeStrip2.transform.position = transform.position;
		fadeStrip2.transform.localScale *= 0.75f;
		
		fadeStrip2.GetComponent<SpriteRenderer>().color = Color.yellow;
		fadeStrip2.GetComponent<BFScaleAnimator>().AnimatedScaleTo(new Vector2(2.5f * fadeStrip2.transform.localScale.x, 2.0f * fadeStrip2.transform.localScale.y));
		fadeStrip2.GetComponent<BFFadeAnimator>().AnimatedFadeOut(false);
	
		yield return new WaitForSeconds(0.4f);

        yield return StartCoroutine(AnimateDestroy());
		Object.Destroy(fadeStrip);
		Object.Destroy(fadeStrip2);
	}
}
