using UnityEngine;

/// <summary>
/// A board that plays by itself: whenever it takes input it waits thinkTime seconds, then makes
/// the first swap it finds that forms a line. PZTutorialController falls back to it when its object
/// has no plain board.
/// </summary>
public class PZAIBoardController : PZBoardController {
	public float thinkTime = 1f;

	private float idle;

	protected override void ReadInput() {
		if (!InputEnabled) {
			idle = 0f;
			return;
		}
		idle += Time.deltaTime;
		int r, c, r2, c2;
		if (idle >= thinkTime && FindMove(out r, out c, out r2, out c2)) {
			idle = 0f;
			StartCoroutine(SwapBlocks(r, c, r2, c2));
		}
	}
}
