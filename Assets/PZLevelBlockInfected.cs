/*
 * Block that counts down and, when the count reaches zero, asks the board to replace it with the
 * block type that matches its infection type. Between steps, the overlay sprite shows the
 * remaining count, tinted with the infection color.
 */
using UnityEngine;

public class PZLevelBlockInfected : PZLevelBlockBasic {
	public Sprite[] infectedSprites;
	public Transform infectedSprite;
	
	public LevelBlockType infectionType;
	public Color infectionColor;
	
	/// <summary>
	/// Starts at 3 unless set otherwise; Awake shows the matching sprite.
	/// </summary>
	public int counter = 3;
	
	public PZLevelBlockInfected() {
	}
	
	protected override void Awake() {
		base.Awake();
		UpdateCounter();
	}
	
	public void DecrementCounterWithBoard(PZBoardController board) {
		// The count never goes below zero, so a call made at zero triggers the replacement again.
		if (this.counter > 0) {	
			this.counter--;
		}
		
		if (this.counter == 0) {
			TriggerWithBoard(board);
		} else {
			UpdateCounter();
		}
	}
	
	public void UpdateCounter() {
		if (this.counter > 0) {
			SpriteRenderer spriteRenderer = infectedSprite.GetComponent<SpriteRenderer>();
			// Sprites are indexed by count minus one, so a count of 3 shows index 2 and needs at
			// least three entries.
			spriteRenderer.sprite = infectedSprites[this.counter-1];
			spriteRenderer.color = infectionColor;
		}
	}
	
	private void TriggerWithBoard(PZBoardController board) {
		infectedSprite.gameObject.SetActive(false);
		// Infection types without a case hide the overlay but cause no replacement.
		switch (this.infectionType) {
			case LevelBlockType.special_infect_tough:
				board.ReplaceInfectedBlock(this, LevelBlockType.special_tough);
				break;
			case LevelBlockType.special_infect_tough_1Hit:
				board.ReplaceInfectedBlock(this, LevelBlockType.special_tough_1Hit);
				break;
			case LevelBlockType.special_infect_tough_2Hit:
				board.ReplaceInfectedBlock(this, LevelBlockType.special_tough_2Hit);
				break;
			case LevelBlockType.special_infect_immovable:
				board.ReplaceInfectedBlock(this, LevelBlockType.special_immovable);
				break;
			case LevelBlockType.special_infect_crystal:
				board.ReplaceInfectedBlock(this, LevelBlockType.special_crystal);
				break;
		}
	}
}
