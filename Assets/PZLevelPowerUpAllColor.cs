/*
 * Power-up cell that, when triggered, plays a sound, clears every block on the board whose type
 * equals clearedType, and then shrinks and removes itself.
 */
using UnityEngine;

public class PZLevelPowerUpAllColor : PZLevelBgCell {
	public PZLevelPowerUpAllColor() {
	}
	
	public override void TriggerOn(PZBoardController board)
	{
		board.tile2Audio.PlayOneShot (board.tile2Audio.clip);
		
		for (r = 0; r < PZBoardController.DIM; r++) {
			for (c = 0; c < PZBoardController.DIM; c++) {
				PZLevelBlockController block = board.levelBlocks[c, r];
				
				// Empty cells are skipped.
				if (block != null && block.Type == clearedType) {
					board.ClearBlockAt(c, r);
				}
			}
		}

        StartCoroutine(AnimateDestroy());
	}
}
