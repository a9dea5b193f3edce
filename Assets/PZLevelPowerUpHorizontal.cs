/*
 * Power-up cell that clears every block in its row and shows one unrotated fade strip across it.
 * The timing is the same as the cross cell: sound and starline at once, the strip after 0.15
 * seconds, and self-removal 0.4 seconds later.
 */
using UnityEngine;
using System.Collections;

public class PZLevelPowerUpHorizontal : PZLevelBgCell {
	public GameObject fxFadeStrip;
	public GameObject particleStarlineCross;
	
	public PZLevelPowerUpHorizontal() {
	}
	
	public override void TriggerOn(PZBoardController board)
	{
		StartCoroutine(ShowFxThenDestroyOn(board));
		for (int i = 0; i < PZBoardController.DIM; i++) {
			// Varying the first argument walks the row, since ClearBlockAt takes the column first,
			// as the board's [c, r] indexing does elsewhere.
			board.ClearBlockAt(i, r);
		}
	}
	
	private IEnumerator ShowFxThenDestroyOn(PZBoardController board)
	{
		board.tile1Audio.PlayOneShot (board.tile1Audio.clip);
		
		//Do the particleStarline
		particleStarlineCross.GetComponent<ParticleStarlineCross>().Play();
	
		yield return new WaitForSeconds(0.15f);

		//Do the fadeStrip
		GameObject fadeStrip = Instantiate(fxFadeStrip, board.transform.position, board.transform.rotation) as GameObject;
		fadeStrip.transform.localScale *= board.adjustScale;
		fadeStrip.transform.parent = board.transform;
		
		fadeStrip.transform.position = transform.position;
		// Shrinks to three quarters before the grow-and-fade animation enlarges it to 2.5 by 2
		// times that size.
		fadeStrip.transform.localScale *= 0.75f;
		fadeStrip.GetComponent<BFScaleAnimator>().AnimatedScaleTo(new Vector2(2.5f * fadeStrip.transform.localScale.x, 2.0f * fadeStrip.transform.localScale.y));
		fadeStrip.GetComponent<BFFadeAnimator>().AnimatedFadeOut(false);
		
		yield return new WaitForSeconds(0.4f);

        yield return StartCoroutine(AnimateDestroy());
		Object.Destroy(fadeStrip);
	}
}
