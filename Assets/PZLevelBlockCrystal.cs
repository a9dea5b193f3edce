/*
 * Crystal block that takes on the color of a neighboring block about to be cleared. It checks up,
 * down, left, then right, and takes the first neighbor with a positive clearOrder, a basic type
 * and the ability to move. If its type is then anything other than crystal, it plays crystal
 * particles and a sound.
 */
using UnityEngine;
using System;

public class PZLevelBlockCrystal : PZLevelBlockBasic {
	public PZLevelBlockCrystal() {
	}
	
	public void UpdateWithBoardReadyToClear(PZBoardController board, int r, int c)
	{
		PZLevelBlockController teamUp = board.LevelBlockControllerAt(r-1, c);
		// The Type <= basic_6 test relies on the basic types coming first in the enum.
		if (teamUp != null && teamUp.clearOrder > 0 && teamUp.Type <= LevelBlockType.basic_6 && teamUp.Movable) {
			this.Type = teamUp.Type;
		} else {
			PZLevelBlockController teamDown = board.LevelBlockControllerAt(r+1, c);
			if (teamDown != null && teamDown.clearOrder > 0 && teamDown.Type <= LevelBlockType.basic_6 && teamDown.Movable) {
				this.Type = teamDown.Type;
			} else {
				PZLevelBlockController teamLeft = board.LevelBlockControllerAt(r, c-1);
				if (teamLeft != null && teamLeft.clearOrder > 0 && teamLeft.Type <= LevelBlockType.basic_6 && teamLeft.Movable) {
					this.Type = teamLeft.Type;
				} else {
					PZLevelBlockController teamRight = board.LevelBlockControllerAt(r, c+1);
					if (teamRight != null && teamRight.clearOrder > 0 && teamRight.Type <= LevelBlockType.basic_6 && teamRight.Movable) {
						this.Type = teamRight.Type;
					}
				}
			}
		}
		// This compares the current type rather than checking whether it changed, so it also fires
		// for a block that was already non-crystal.
		if(Type != LevelBlockType.special_crystal)
		{
			board.PlayCrystalParticlesOn(transform.position);
			board.blockCrystalAudio.PlayOneShot (board.blockCrystalAudio.clip);
		}
	}
}
