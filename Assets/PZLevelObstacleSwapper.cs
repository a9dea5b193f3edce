/*
 * Obstacle cell that does nothing when triggered. SwapOn moves the basic block on its cell to the
 * next enabled color and plays a scale pop.
 */
using UnityEngine;

public class PZLevelObstacleSwapper : PZLevelBgCell {
	public PZLevelObstacleSwapper() {
	}
	
	void Start() {
		triggerTime = 0.0f;
	}
	
    public override void TriggerOn(PZBoardController board)
    {
    }
	
	public void SwapOn(PZBoardController board)
	{
		PZLevelBlockController block = board.levelBlocks[c, r];
		
		if (block != null && block.Type <= LevelBlockType.basic_6) {
			// Wraps by colorsEnabled: with 4 colors, value 3 goes to 0.
			block.Type = (LevelBlockType)(((int)block.Type + 1) % board.level.colorsEnabled);
			
			block.ScaleUpDown();
		}
	}
}
