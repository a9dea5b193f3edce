/*
 * Runs a countdown popup that offers five extra moves for a fixed coin price before the game ends.
 * While the popup is enabled, the button is enabled and the timer is not paused, the counter drops
 * 0.2 and the radial fill drops 0.013334 every 0.2s. The button is disabled once the fill empties,
 * and buying or opening the store pauses the timer. Awake shifts the tweens by the scenes
 * manager's vertical offset.
 */
using UnityEngine;

public class PZPreGameOverPopup : MonoBehaviour {
	public dfTweenGroup tween;
	public dfButton button;
	public dfLabel counterLabel;
	public dfRadialSprite radialSprite;

	static int PREGAMEOVER_5MOVES_COST = 77;

	bool paused = false;

	/// <summary>
	/// Shows 15 at first. The fill empties after about 75 steps (15s), when 15.9 minus 15.0 already
	/// floors to 0.
	/// </summary>
	float counter = 15.9f;
	float delta = 0.2f;

	void FixedUpdate() {
		delta -= Time.fixedDeltaTime;
		if (delta <= 0.0f && button.IsEnabled && !paused) {
			counter -= 0.2f;
			delta = 0.2f;
			counter = Mathf.Max (0, counter);
			counterLabel.Text = Mathf.Floor (counter).ToString();

			radialSprite.FillAmount -= 0.013334f;
			if (radialSprite.FillAmount <= 0.0f) {
				button.Disable();
			}
		}
	}

	void OnEnable () {
		paused = false;
		button.Text = Language.Get ("PreGameOverBtn") + " " + PREGAMEOVER_5MOVES_COST + " " + Language.Get ("Coins");
		tween.Play ();

		counter = 15.9f;
		radialSprite.FillAmount = 1.0f;
		button.Enable ();
		counterLabel.Text = Mathf.Floor (counter).ToString();
	}

	void StopTimer () {
		paused = true;
		tween.Stop ();
	}

	public void FinishedTween () {
		BFScenesManager.SharedInstance.PopControl (GetComponent<dfPanel>());
		PZBoardController.Instance ().FinishedPreGameOver ();
	}

	public void BuyCoins () {
		StopTimer ();
		BFScenesManager.SharedInstance.OpenStore();
	}

	public void BuyMoves () {
		StopTimer ();
		var player = BFPlayer.Instance;
		// With enough coins it adds 5 moves, refreshes labels, notifies the board, spends the
		// coins and closes; otherwise it opens the store.
		if (player.coins >= PREGAMEOVER_5MOVES_COST) {
			var board = PZBoardController.Instance ();
			board.level.maxMoves += 5;
			board.level.UpdateLabels ();
			board.DidActivateConsumableEffect ();
			PZEvent.TrackEvent(PZEvent.Board.Purchased.PreGameOverMoves);
			BFPlayer.Instance.spendCoins(PREGAMEOVER_5MOVES_COST);
			BFScenesManager.SharedInstance.PopControl (GetComponent<dfPanel>());
		} else {
			BuyCoins();
		}
	}

	void Awake() {
		var scenesManager = BFScenesManager.SharedInstance;
		foreach(dfTweenVector3 vectorTween in tween.Tweens) {
			vectorTween.StartValue = new Vector3(vectorTween.StartValue.x, vectorTween.StartValue.y + scenesManager.getDY(), vectorTween.StartValue.z);
			vectorTween.EndValue = new Vector3(vectorTween.EndValue.x, vectorTween.EndValue.y + scenesManager.getDY(), vectorTween.EndValue.z);
		}
	}
}
