using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Playing a level on the board, in the scene the Player builds and through its input lines. The
// first run enters level 1 by itself; a test paints the blocks it needs over that board (colours
// 0 to 4 in a pattern with no line and no swap, so that only the test's own lines clear), then
// swaps through the board's input.
public class BoardTests : PlayerRun
{
	const LevelBlockType FIVE = LevelBlockType.basic_6;

	public BoardTests()
	{
		Start(NewFolder());
		Run("wait 3");
	}

	static PZBoardController Board { get { return Scenes.Board; } }
	static PZLevel Level { get { return Scenes.Board.level; } }

	static PZLevelBlockController At(int r, int c)
	{
		return Board.levelBlocks[c, r];
	}

	static void Set(int r, int c, LevelBlockType type)
	{
		At(r, c).Type = type;
	}

	// Colours (c + 3r) % 5 everywhere, and one spare swap at the top right, (7,8) with (8,8), so the
	// board is not shuffled after a turn. Level 1's bag has no fives, so the blocks that drop into
	// row 8 over columns 0 to 2 make no line with (8,3).
	static void Paint()
	{
		for (int r = 0; r < 9; r++) {
			for (int c = 0; c < 9; c++) {
				if (At(r, c) != null) {
					Set(r, c, (LevelBlockType)((c + 3 * r) % 5));
				}
			}
		}
		Set(8, 3, FIVE);
		Set(8, 6, FIVE);
		Set(8, 7, FIVE);
		Set(7, 8, FIVE);
	}

	// Paints a line of three at row 0, columns 0 to 2, that the swap (1,2) with (0,2) completes.
	void PaintRowLine(LevelBlockType type)
	{
		Paint();
		Set(0, 0, type);
		Set(0, 1, type);
		Set(1, 2, type);
	}

	void SwapRowLine()
	{
		Run("swap 1 2 0 2", "wait 8");
	}

	// A line played with six moves left: at five, the more-moves button slides in.
	void FiveMovesLeft()
	{
		PaintRowLine(FIVE);
		Level.maxMoves = 6;
		SwapRowLine();
	}

	// Another level, entered through the pause's restart.
	void Play(int level)
	{
		BFPlayer.Instance.currentLevel = level;
		Run("tap Gameplay OpenPause", "tap Pause Restart", "wait 4");
	}

	static bool Gone(PZLevelBlockController block)
	{
		return block == null;
	}

	static int Infected()
	{
		return Board.levelBlocks.Cast<PZLevelBlockController>().Count(b => Board.isBlockInfected(b));
	}

	// win.txt's swaps, which win level 1 on the engine's seeded random numbers, below a best score
	// set before: the win is recorded with the best kept, and the new node waits locked on the map
	// for the avatar to arrive and unlock it.
	[Fact]
	public void LevelOneIsWonBySwapsAndNextTakesTheAvatarToTheUnlockedNode()
	{
		BFPlayer player = BFPlayer.Instance;
		player.setScoreForLevel(1, 100000);
		Run("swap 4 3 4 4", "wait 10");
		Assert.True(Level.points > 0);
		Assert.Equal(9, Level.maxMoves);
		Run("swap 4 7 4 8", "wait 10", "swap 1 2 0 2", "wait 10", "swap 1 6 0 6", "wait 10");
		Assert.Equal("Level Complete", Top());
		Assert.True(Commands.Find("LevelComplete").GetComponent<PZLevelCompleteController>().star1fullSprite.IsVisible);
		Assert.True(Level.boss1.totalCleared >= 12);
		string screen = commands.Screen();
		Assert.Contains("Count1: " + Level.boss1.totalCleared + "/12", screen);
		Assert.True(player.hasUnlockedLevel(2));
		Assert.Equal(Math.Max(1, Level.stars()), player.starsForLevel(1));
		Assert.False(Level.highscore);
		Assert.Equal(100000, player.scoreForLevel(1));
		Assert.Contains("nodes: 1 " + player.starsForLevel(1) + "*, 2 locked, 3 locked", screen);
		Assert.Contains("avatar at node 1", screen);
		Run("tap LevelComplete NextLevel", "wait 3");
		Assert.Equal("Level Start", Top());
		screen = commands.Screen();
		Assert.Contains("Title: Level 2", screen);
		Assert.Contains("2 0*, 3 locked", screen);
		Assert.Contains("avatar at node 2", screen);
	}

	// A replay from Level Complete: the avatar reaches the unlocked node once the map shows again,
	// and the completion is reported once.
	[Fact]
	public void AReplayAfterTheWinReportsTheCompletionOnceTheAvatarArrives()
	{
		Run("swap 4 3 4 4", "wait 10", "swap 4 7 4 8", "wait 10", "swap 1 2 0 2", "wait 10", "swap 1 6 0 6", "wait 10");
		Host.Log.Clear();
		Run("tap LevelComplete Replay", "wait 3", "swap 4 3 4 4", "wait 10", "tap Gameplay OpenPause", "tap Pause Quit", "wait 1");
		Assert.Contains("avatar at node 2", commands.Screen());
		Assert.Single(Host.Log, line => line == "Playhaven: content request 'lvl_complete'");
	}

	[Fact]
	public void OutOfMovesOpensPreGameOverThenLevelFailed()
	{
		PaintRowLine(FIVE);
		Level.maxMoves = 1;
		SwapRowLine();
		Assert.Equal("PreGameOver", Top());
		Assert.False(Board.InputEnabled);
		Run("wait 17");
		Assert.Equal("Level Failed", Top());
	}

	[Fact]
	public void PreGameOversCloseAfterAStoreVisitFailsTheLevel()
	{
		PaintRowLine(FIVE);
		Level.maxMoves = 1;
		SwapRowLine();
		Run("tap PreGameOver BuyMoves", "wait 1", "tap Store ClosePanel", "wait 20");
		Assert.Equal("PreGameOver", Top());
		Run("tap PreGameOver FinishedTween", "wait 1");
		Assert.Equal("Level Failed", Top());
	}

	[Fact]
	public void MovesBoughtInPreGameOverResumePlay()
	{
		BFPlayer.Instance.receiveCoins(100);
		PaintRowLine(FIVE);
		Level.maxMoves = 1;
		SwapRowLine();
		Run("tap PreGameOver BuyMoves", "wait 1");
		Assert.Equal("Gameplay", Top());
		Assert.Equal(5, Level.maxMoves);
		Assert.True(Board.InputEnabled);
	}

	[Fact]
	public void ASwapWithoutALineGoesBackAndALineSpendsAMove()
	{
		PaintRowLine(LevelBlockType.basic_1);
		PZLevelBlockController a = At(4, 4), b = At(4, 5);
		Run("swap 4 4 4 5", "wait 2");
		Assert.Same(a, At(4, 4));
		Assert.Same(b, At(4, 5));
		Assert.Equal(10, Level.maxMoves);
		Assert.Equal(0, Level.points);

		PZLevelBlockController[] line = { At(0, 0), At(0, 1), At(1, 2) };
		SwapRowLine();
		Assert.True(line.All(Gone));
		Assert.Equal(9, Level.maxMoves);
		Assert.Equal(30, Level.points);
		Assert.Equal(3, Level.boss1.totalCleared);
		Assert.Equal("9", Level.boss1.hitCounter.Text);
	}

	[Fact]
	public void TheBackgroundComesFromItsBundleAndTheParticlesDrawInTheirLayer()
	{
		Assert.Equal("BoardBackground_SD", Board.backgroundSpriteRenderer.sprite.texture.name);
		PaintRowLine(FIVE);
		Run("swap 1 2 0 2", "wait 0.5");
		ParticleSystem[] particles = Board.GetComponentsInChildren<ParticleSystem>().Where(p => p.name.EndsWith("(Clone)")).ToArray();
		Assert.NotEmpty(particles);
		Assert.All(particles, p => Assert.Equal("Effects", p.renderer.sortingLayerName));
	}

	[Fact]
	public void BlocksFallPastPassthroughCellsAndNeverIntoDisabledOnes()
	{
		Play(7);
		Paint();
		// Column 2 has a passthrough cell at row 4; rows 1 to 3 clear.
		Set(1, 2, FIVE);
		Set(2, 2, FIVE);
		Set(3, 3, FIVE);
		PZLevelBlockController above = At(5, 2);
		Run("swap 3 3 3 2", "wait 8");
		Assert.Same(above, At(1, 2));
		Assert.Null(At(4, 2));
		Assert.Equal(Board.PositionFor(1, 2), above.transform.position);
		for (int r = 0; r < 9; r++) {
			for (int c = 0; c < 9; c++) {
				Assert.Equal(Level.PositionEnabledAt(r, c), At(r, c) != null);
			}
		}
	}

	[Fact]
	public void JailedBlocksCantBeDraggedAndALineFreesThemInsteadOfClearing()
	{
		PaintRowLine(FIVE);
		PZLevelBlockController jailed = Board.SpawnBlock(LevelBlockType.special_immovable, 0, 0);
		Assert.Equal(FIVE, jailed.Type);
		Assert.False(jailed.Movable);
		Run("swap 0 0 1 0", "wait 2");
		Assert.Same(jailed, At(0, 0));
		SwapRowLine();
		Assert.Same(jailed, At(0, 0));
		Assert.True(jailed.Movable);
		Assert.Equal(9, Level.maxMoves);
	}

	[Fact]
	public void ToughBlocksCrackNextToALineAndBreakOnTheLastHit()
	{
		PaintRowLine(FIVE);
		PZLevelBlockController cracked = Board.SpawnBlock(LevelBlockType.special_tough_2Hit, 1, 1);
		PZLevelBlockController tough = Board.SpawnBlock(LevelBlockType.special_tough, 0, 3);
		SwapRowLine();
		Assert.Equal(LevelBlockType.special_tough_1Hit, cracked.Type);
		Assert.Same(cracked, At(0, 1));
		Assert.True(Gone(tough));
	}

	[Fact]
	public void ACrystalTakesTheColourOfTheLineNextToItAndClearsWithIt()
	{
		PaintRowLine(LevelBlockType.basic_1);
		PZLevelBlockController crystal = Board.SpawnBlock(LevelBlockType.special_crystal, 0, 3);
		SwapRowLine();
		Assert.True(Gone(crystal));
		Assert.Equal(4, Level.boss1.totalCleared);
	}

	[Fact]
	public void AnInfectionRunsOutIntoWhatItCarries()
	{
		PaintRowLine(FIVE);
		PZLevelBlockInfected infected = (PZLevelBlockInfected)Board.SpawnBlock(LevelBlockType.special_infect_tough, 4, 4);
		Assert.Equal(LevelBlockType.basic_2, infected.Type);
		Assert.Equal(3, infected.counter);
		infected.counter = 2;
		SwapRowLine();
		Assert.Equal(1, infected.counter);
		Assert.True(Board.isBlockInfected(infected));
		PaintRowLine(FIVE);
		SwapRowLine();
		Assert.True(Gone(infected));
		Assert.Equal(LevelBlockType.special_tough, At(4, 4).Type);
	}

	[Fact]
	public void ADonutLeavesAtTheBottomOfTheBoard()
	{
		PaintRowLine(FIVE);
		PZLevelBlockController donut = Board.SpawnBlock(LevelBlockType.special_purple, 1, 0);
		SwapRowLine();
		Assert.True(Gone(donut));
		// The line scores 30 and the donut, leaving in the next wave, 20.
		Assert.Equal(50, Level.points);
	}

	[Fact]
	public void LineCellsClearTheirRowColumnOrCross()
	{
		foreach (BgCellType type in new[] { BgCellType.powerup_horizontal, BgCellType.powerup_vertical, BgCellType.powerup_cross }) {
			PaintRowLine(FIVE);
			PZLevelBgCell cell = Board.SpawnBgCell(type, 0, 1);
			PZLevelBlockController inRow = At(0, 7), inColumn = At(6, 1);
			SwapRowLine();
			Assert.Equal(type != BgCellType.powerup_vertical, Gone(inRow));
			Assert.Equal(type != BgCellType.powerup_horizontal, Gone(inColumn));
			Assert.False(cell);
		}
	}

	[Fact]
	public void TheAllColourCellClearsEveryBlockOfTheColourOnIt()
	{
		PaintRowLine(LevelBlockType.basic_1);
		Board.SpawnBgCell(BgCellType.powerup_all_color, 0, 1);
		List<PZLevelBlockController> zeros = Board.levelBlocks.Cast<PZLevelBlockController>().Where(b => b.Type == LevelBlockType.basic_1).ToList();
		Assert.Equal(16, zeros.Count);
		SwapRowLine();
		Assert.True(zeros.All(Gone));
		Assert.True(Level.boss1.totalCleared >= 16);
	}

	[Fact]
	public void ASwapperTurnsItsBlockToTheNextColourEachTurn()
	{
		PaintRowLine(FIVE);
		Board.SpawnBgCell(BgCellType.obstacle_swapper, 4, 4);
		PZLevelBlockController block = At(4, 4);
		Set(4, 4, LevelBlockType.basic_3);
		SwapRowLine();
		Assert.Same(block, At(4, 4));
		Assert.Equal(LevelBlockType.basic_4, block.Type);
	}

	[Fact]
	public void TheEnemyInfectsBlocksWhenItsCountdownEnds()
	{
		PaintRowLine(FIVE);
		Level.boss1.Init(3, 1, LevelBlockType.special_infect_tough, 1, 5, LevelBlockType.basic_1, 12, false);
		SwapRowLine();
		Assert.Equal(1, Infected());
	}

	[Fact]
	public void AComboStunsTheEnemySoItSkipsItsAttack()
	{
		Paint();
		// Column 0's line of fives falls, and the block from row 3 lines up with row 0's two fours.
		Set(0, 0, FIVE);
		Set(1, 0, FIVE);
		Set(2, 1, FIVE);
		Set(3, 0, LevelBlockType.basic_5);
		Set(0, 1, LevelBlockType.basic_5);
		Set(0, 2, LevelBlockType.basic_5);
		Level.boss1.Init(3, 1, LevelBlockType.special_infect_tough, 1, 2, LevelBlockType.basic_1, 12, false);
		Run("swap 2 1 2 0", "wait 8");
		Assert.StartsWith("Combo x", Commands.Find("Announcement").GetComponent<PZAnnouncementPopup>().label.Text);
		Assert.True(Level.boss1.stunTurns > 0);
		Assert.Equal(1, Level.boss1.initialTurnsToInfect);
		Assert.Equal(0, Infected());
	}

	[Fact]
	public void EachPowerUpWorksFromItsButton()
	{
		BFPlayer.Instance.receiveCoins(200);
		Paint();
		PZLevelBlockController inRow = At(4, 0), inColumn = At(0, 4), away = At(0, 0);
		Run("tap ClearRows performAction", "wait 0.5", "tap PowerUpPanel BtnPressed", "wait 0.5", "touch 4 4", "wait 5");
		Assert.True(Gone(inRow) && Gone(inColumn));
		Assert.False(Gone(away));
		Assert.Equal(0, BFPlayer.Instance.clearRowsEffectCount);
		Assert.False(Commands.Find("ClearRows").GetComponent<PZPowerupButton>().countLabel.gameObject.activeInHierarchy);

		Paint();
		PZLevelBlockController[,] before = (PZLevelBlockController[,])Board.levelBlocks.Clone();
		Run("tap Scramble performAction", "wait 0.5", "tap PowerUpPanel BtnPressed", "wait 0.5", "tap PowerUpPanel BtnPressed", "wait 0.3");
		Assert.Contains("Shuffling!", commands.Screen());
		Run("wait 3");
		Assert.NotEqual(before.Cast<PZLevelBlockController>(), Board.levelBlocks.Cast<PZLevelBlockController>());

		FiveMovesLeft();
		Run("tap MoreMoves performAction", "wait 0.5", "tap PowerUpPanel BtnPressed", "wait 0.5", "tap PowerUpPanel BtnPressed", "wait 1");
		Assert.Equal(10, Level.maxMoves);
		Assert.Equal(275 - 60 - 18 - 72, BFPlayer.Instance.coins);
		Assert.True(Board.InputEnabled);
	}

	[Fact]
	public void ABoardWithNoSwapIsShuffled()
	{
		FiveMovesLeft();
		Paint();
		// The spare swap is gone: no swap is left.
		Set(7, 8, LevelBlockType.basic_4);
		PZLevelBlockController[,] before = (PZLevelBlockController[,])Board.levelBlocks.Clone();
		Run("tap MoreMoves performAction", "wait 0.5", "tap PowerUpPanel BtnPressed", "wait 0.5", "tap PowerUpPanel BtnPressed", "wait 0.3");
		Assert.Contains("Shuffling!", commands.Screen());
		Run("wait 5");
		Assert.NotEqual(before.Cast<PZLevelBlockController>(), Board.levelBlocks.Cast<PZLevelBlockController>());
		Assert.True(Board.InputEnabled);
	}
}
