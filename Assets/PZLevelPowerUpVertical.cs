/*
 * Power-up cell that clears every block in its column and shows one fade strip turned 90 degrees
 * along it. The timing matches the row cell: sound and starline at once, the strip after 0.15
 * seconds, and self-removal 0.4 seconds later.
 */
using UnityEngine;
using System.Collections;

public class PZLevelPowerUpVertical : PZLevelBgCell {
	public GameObject fxFadeStrip;
	public GameObject particleStarlineCross;
	
	public PZLevelPowerUpVertical() {
	}
	
	public override void TriggerOn(PZBoardController board)
	{
		StartCoroutine(ShowFxThenDestroyOn(board));
		for (int i = 0; i < PZBoardController.DIM; i++) {
			// The column stays fixed while the row index varies.
			board.ClearBlockAt(c, i);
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
		// The 90-degree turn lays the strip along the column.
		fadeStrip.transform.Rotate(0.0f, 0.0f, 90.0f);
		fadeStrip.transform.localScale *= 0.75f;
		fadeStrip.GetComponent<BFScaleAnimator>().AnimatedScaleTo(new Vector2(2.5f * fadeStrip.transform.localScale.x, 2.0f * fadeStrip.transform.localScale.y));
		fadeStrip.GetComponent<BFFadeAnimator>().AnimatedFadeOut(false);
		
		yield return new WaitForSeconds(0.4f);

        yield return StartCoroutine(AnimateDestroy());
		Object.Destroy(fadeStrip);
	}
}
