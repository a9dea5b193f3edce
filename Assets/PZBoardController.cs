using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The 9 by 9 board of a level: its blocks, background cells, input and turns. Grids are indexed
/// [column, row], row 0 at the bottom. A turn is a drag of a block onto its neighbour; lines of three
/// or more clear in waves, blocks fall and new ones drop in, then infections, swappers and enemies
/// take their turn.
/// </summary>
public class PZBoardController : MonoBehaviour {
	public const int DIM = 9;
	/// <summary>
	/// World size of a cell before adjustScale.
	/// </summary>
	private const float CELL_SIZE = 0.7f;

	private static PZBoardController _Instance = null;

	public PZLevel level;
	public PZLevelBlockController[,] levelBlocks = new PZLevelBlockController[DIM, DIM];
	private PZLevelBgCell[,] bgCells = new PZLevelBgCell[DIM, DIM];
	public SpriteRenderer backgroundSpriteRenderer;
	public float adjustScale = 1f;

	// Block prefabs: the basic one also makes the jailed, tough and donut blocks, with the sprites below.
	public PZLevelBlockBasic basicBlockPrefab;
	public PZLevelBlockCrystal crystalBlockPrefab;
	public PZLevelBlockInfected infectedBlockPrefab;
	public Sprite toughSprite;
	public Sprite tough1HitSprite;
	public Sprite tough2HitSprite;
	public Sprite purpleSprite;

	public PZLevelPowerUpHorizontal horizontalCellPrefab;
	public PZLevelPowerUpVertical verticalCellPrefab;
	public PZLevelPowerUpCross crossCellPrefab;
	public PZLevelPowerUpAllColor allColorCellPrefab;
	public PZLevelObstacleSwapper swapperCellPrefab;

	// Effects: particle prefabs played where a block goes, glows (SpriteRenderer with BFMoveAnimator,
	// BFScaleAnimator and BFFadeAnimator) and the sparkle over the board while a power-up is ready.
	public ParticleSystem particlesPrefab;
	public ParticleSystem shatterParticlesPrefab;
	public ParticleSystem chocolateParticlesPrefab;
	public ParticleSystem crystalParticlesPrefab;
	public SpriteRenderer glowPrefab;
	public SpriteRenderer glowStarPrefab;
	public ParticleSystem sparkleLines;

	public AudioSource tile1Audio;
	public AudioSource tile2Audio;
	public AudioSource tile3Audio;
	public AudioSource clearAudio;
	public AudioSource comboAudio;
	public AudioSource blockChocolateAudio;
	public AudioSource blockCrystalAudio;
	public AudioSource blockFallAudio;
	public AudioSource blenderAudio;
	public AudioSource bossAttackAudio;
	public AudioSource bossStunnedAudio;
	public AudioSource bossChargeAudio;
	public AudioSource bossDeathAudio;
	public AudioSource minionAttackAudio;
	public AudioSource minionStunnedAudio;
	public AudioSource minionChargeAudio;
	public AudioSource minionDeathAudio;
	public AudioClip sfxCombo1;
	public AudioClip sfxCombo2;

	/// <summary>
	/// The power-up whose panel is open; the next tap on the board goes to it.
	/// </summary>
	public PZConsumableEffect ActiveConsumableEffect { get; set; }
	public bool InputEnabled { get; set; }

	private PZTutorialController tutorial;

	// Drag in progress: the cell pressed and where the press began.
	private bool dragging;
	private int dragR;
	private int dragC;
	private Vector3 dragFrom;

	// The wave being cleared (0 for the swap's own lines), the background cells that cleared blocks
	// set off, the cells cleared in this wave and how long their animations take.
	private int wave;
	private List<PZLevelBgCell> pendingCells = new List<PZLevelBgCell>();
	private List<Vector2> clearedCells = new List<Vector2>();
	private float clearWait;
	private int flights;
	private bool shuffling;
	// When the last glow in flight lands, so that the turn waits for the infections it brings.
	private float glowsLanded;

	public static PZBoardController Instance() {
		return _Instance;
	}

	void Awake() {
		_Instance = this;
	}

	#region Level setup

	/// <summary>
	/// Builds the board of the level PZLevel has just read: the level's own blocks and background
	/// cells, the swappers, then random colours that make no line in the other enabled cells.
	/// Input stays off until the pre-game popup ends.
	/// </summary>
	public void InitializeBoard() {
		if (level == null) {
			level = GetComponent<PZLevel>();
		}
		StopAllCoroutines();
		for (int r = 0; r < DIM; r++) {
			for (int c = 0; c < DIM; c++) {
				if (levelBlocks[c, r] != null) {
					Destroy(levelBlocks[c, r].gameObject);
				}
				if (bgCells[c, r] != null) {
					Destroy(bgCells[c, r].gameObject);
				}
			}
		}
		levelBlocks = new PZLevelBlockController[DIM, DIM];
		bgCells = new PZLevelBgCell[DIM, DIM];
		pendingCells.Clear();
		clearedCells.Clear();
		ActiveConsumableEffect = null;
		InputEnabled = false;
		dragging = false;
		shuffling = false;
		wave = 0;
		clearWait = 0f;

		level.SpawnInitialPowerUpsAndObstaclesIn(this);
		for (int r = 0; r < DIM; r++) {
			for (int c = 0; c < DIM; c++) {
				// The spot swapper's code sits in the block grid, which PZLevel leaves to the board.
				if (level.IsHardcodedBlock(r, c, (LevelBlockType)BgCellType.obstacle_swapper)) {
					SpawnBgCell(BgCellType.obstacle_swapper, r, c);
				}
				if (level.PositionEnabledAt(r, c) && levelBlocks[c, r] == null) {
					PZLevelBlockController block = NewBlock(basicBlockPrefab, PositionFor(r, c));
					levelBlocks[c, r] = block;
					block.Type = level.ShufledBlockType();
					for (int tries = 0; tries < 10 && HasMatchAt(r, c); tries++) {
						block.Type = level.ShufledBlockType();
					}
				}
			}
		}
		if (!HasPossibleMove()) {
			Shuffle();
			PlaceAll();
		}

		tutorial = GetComponent<PZTutorialController>();
		if (tutorial != null) {
			tutorial.Initialize();
		}
	}

	/// <summary>
	/// Pause's restart: one more energy, the level read again and a new board.
	/// </summary>
	public void ReStartLevel() {
		BFPlayer.Instance.PlayLevel();
		level.ConfigureLevel();
		level.Reset();
		InitializeBoard();
		BFScenesManager.SharedInstance.OpenPreGameStart(level);
	}

	public void FinishedPreGameStart() {
		InputEnabled = true;
		if (tutorial != null) {
			tutorial.ShowTutorialLayer();
		}
	}

	/// <summary>
	/// The out-of-moves popup ran out without moves bought: the level is lost.
	/// </summary>
	public void FinishedPreGameOver() {
		BFScenesManager.SharedInstance.LeaveGameplay(level);
	}

	/// <summary>
	/// Records the win, with the highscore badge when the points beat the best kept for the level,
	/// and leaves for Level Complete.
	/// </summary>
	public void FinishedPreGameWin() {
		BFPlayer player = BFPlayer.Instance;
		level.highscore = level.points > player.scoreForLevel(player.currentLevel);
		int topLevel = player.topUnlockedLevel;
		player.winCurrentLevelWith(level.stars(), level.points);
		if (player.topUnlockedLevel > topLevel) {
			// The new node shows locked until the avatar reaches it and plays its unlock effect.
			BFScenesManager.SharedInstance.GetControl("Map").GetComponent<PZMapController>().TemporalLockNode();
		}
		BFScenesManager.SharedInstance.LeaveGameplay(level);
	}

	#endregion

	#region Input

	void Update() {
		ReadInput();
	}

	/// <summary>
	/// A press on a movable block starts a drag; once it moves half a cell toward a neighbour the two
	/// swap. While a power-up waits for its cell, a press goes to it instead. Nothing is read while
	/// the game is paused.
	/// </summary>
	private void ReadInput() {
		if (!InputEnabled || Time.timeScale == 0f) {
			dragging = false;
			return;
		}
		Vector3 world = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		Vector3 local = world - transform.position;
		float size = CELL_SIZE * adjustScale;
		if (Input.GetMouseButtonDown(0)) {
			int r = (int)Mathf.Floor(local.y / size + 0.5f) + DIM / 2;
			int c = (int)Mathf.Floor(local.x / size + 0.5f) + DIM / 2;
			if (ActiveConsumableEffect != null) {
				ActiveConsumableEffect.TriggerOn(r, c);
				return;
			}
			PZLevelBlockController block = LevelBlockControllerAt(r, c);
			if (CanSwap(block)) {
				dragging = true;
				dragR = r;
				dragC = c;
				dragFrom = world;
				block.Select();
			}
		} else if (dragging) {
			PZLevelBlockController block = levelBlocks[dragC, dragR];
			Vector3 delta = world - dragFrom;
			if (!Input.GetMouseButton(0)) {
				dragging = false;
				block.Unselect();
			} else if (Mathf.Max(Mathf.Abs(delta.x), Mathf.Abs(delta.y)) > size / 2f) {
				dragging = false;
				block.Unselect();
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) {
					StartCoroutine(SwapBlocks(dragR, dragC, dragR, dragC + (delta.x > 0 ? 1 : -1)));
				} else {
					StartCoroutine(SwapBlocks(dragR, dragC, dragR + (delta.y > 0 ? 1 : -1), dragC));
				}
			}
		}
	}

	#endregion

	#region Turn

	/// <summary>
	/// Swaps two neighbours. Without a line they go back and nothing is spent; with one, a move is
	/// spent and the turn plays out.
	/// </summary>
	private IEnumerator SwapBlocks(int r, int c, int r2, int c2) {
		if (!CanSwap(LevelBlockControllerAt(r2, c2))) {
			yield break;
		}
		InputEnabled = false;
		yield return StartCoroutine(Exchange(r, c, r2, c2));
		if (!HasMatchAt(r, c) && !HasMatchAt(r2, c2)) {
			yield return StartCoroutine(Exchange(r, c, r2, c2));
			InputEnabled = true;
			yield break;
		}
		level.maxMoves--;
		level.UpdateLabels();
		yield return StartCoroutine(ClearAndFall());
		yield return StartCoroutine(EndTurn());
	}

	private IEnumerator Exchange(int r, int c, int r2, int c2) {
		PZLevelBlockController a = levelBlocks[c, r];
		PZLevelBlockController b = levelBlocks[c2, r2];
		levelBlocks[c, r] = b;
		levelBlocks[c2, r2] = a;
		float wait = Mathf.Max(a.GetComponent<BFMoveAnimator>().AnimatedMoveTo(PositionFor(r2, c2)),
			b.GetComponent<BFMoveAnimator>().AnimatedMoveTo(PositionFor(r, c)));
		yield return new WaitForSeconds(wait + 0.05f);
	}

	/// <summary>
	/// After the clears: infected blocks count down, swappers turn their blocks' colour (and what
	/// lines that makes clears), the enemies act, the tutorial shows its next step and the end of the
	/// level is checked.
	/// </summary>
	private IEnumerator EndTurn() {
		if (!level.LevelCleared()) {
			foreach (PZLevelBlockController block in AllBlocks()) {
				if (isBlockInfected(block)) {
					((PZLevelBlockInfected)block).DecrementCounterWithBoard(this);
				}
			}
			foreach (PZLevelBgCell cell in bgCells) {
				if (cell is PZLevelObstacleSwapper) {
					((PZLevelObstacleSwapper)cell).SwapOn(this);
				}
			}
			yield return StartCoroutine(ClearAndFall());
			glowsLanded = 0f;
			yield return StartCoroutine(level.UpdateWithBoard(this));
			// Infections land when their glow reaches the cell.
			while (Time.time < glowsLanded) {
				yield return null;
			}
			yield return new WaitForSeconds(0.1f);
			if (tutorial != null) {
				tutorial.ClearTutorialLayer();
				tutorial.ShowTutorialLayer();
			}
		}
		yield return StartCoroutine(CheckEnd());
	}

	/// <summary>
	/// A cleared level opens PreGameWin and one with no moves left PreGameOver; otherwise a board
	/// with no swap left is shuffled and play goes on.
	/// </summary>
	private IEnumerator CheckEnd() {
		for (int tries = 0; tries < 3 && !level.LevelCleared() && level.maxMoves > 0 && !HasPossibleMove(); tries++) {
			yield return StartCoroutine(AnimatedShuffleBoard(true));
			yield return StartCoroutine(ClearAndFall());
		}
		if (level.LevelCleared()) {
			// Lets the last hits reach the enemies.
			yield return new WaitForSeconds(1.5f);
			if (tutorial != null) {
				tutorial.ClearTutorialLayer();
			}
			BFScenesManager.SharedInstance.OpenPreGameWin();
		} else if (level.maxMoves <= 0) {
			BFScenesManager.SharedInstance.OpenPreGameOver();
		} else {
			InputEnabled = true;
		}
	}

	/// <summary>
	/// A power-up or bought moves are done: what it cleared falls and refills, without a move spent
	/// or an enemy turn, and play goes on.
	/// </summary>
	public void DidActivateConsumableEffect() {
		ActiveConsumableEffect = null;
		StartCoroutine(ResolveConsumableEffect());
	}

	private IEnumerator ResolveConsumableEffect() {
		InputEnabled = false;
		while (shuffling) {
			yield return null;
		}
		yield return StartCoroutine(FinishWave());
		yield return StartCoroutine(Fall());
		yield return StartCoroutine(ClearAndFall());
		yield return StartCoroutine(CheckEnd());
	}

	#endregion

	#region Lines and clears

	/// <summary>
	/// Clears in waves while lines (or donuts at an exit) remain; every wave after the first is a
	/// combo, which scores more, may stun the enemies and is announced.
	/// </summary>
	private IEnumerator ClearAndFall() {
		bool cleared = false;
		for (wave = 0; MarkAll(); wave++) {
			cleared = true;
			if (wave > 0) {
				level.DidCombo(wave + 1);
				BFScenesManager.SharedInstance.OpenAnnouncement(wave + 1);
			}
			ClearMarked();
			yield return StartCoroutine(FinishWave());
			yield return StartCoroutine(Fall());
		}
		wave = 0;
		if (cleared) {
			level.showComboPoints(this);
		}
	}

	private static bool Matchable(PZLevelBlockController block) {
		return block != null && block.Type <= LevelBlockType.basic_6;
	}

	private static bool IsTough(LevelBlockType type) {
		return type >= LevelBlockType.special_tough && type <= LevelBlockType.special_tough_2Hit;
	}

	/// <summary>
	/// Jailed colour blocks, tough blocks and empty cells can't be dragged.
	/// </summary>
	private static bool CanSwap(PZLevelBlockController block) {
		return block != null && block.Movable && !IsTough(block.Type);
	}

	private int Run(int r, int c, int dr, int dc, LevelBlockType type) {
		int n = 0;
		for (r += dr, c += dc; Matchable(LevelBlockControllerAt(r, c)) && levelBlocks[c, r].Type == type; r += dr, c += dc) {
			n++;
		}
		return n;
	}

	private bool HasMatchAt(int r, int c) {
		PZLevelBlockController block = LevelBlockControllerAt(r, c);
		return Matchable(block) && (Run(r, c, 0, 1, block.Type) + Run(r, c, 0, -1, block.Type) >= 2
			|| Run(r, c, 1, 0, block.Type) + Run(r, c, -1, 0, block.Type) >= 2);
	}

	/// <summary>
	/// Marks this wave's clears: each line gets the next clearOrder (lines clear 0.3 seconds apart),
	/// its first block the sound for its length, lines of four a glow and of five a star glow.
	/// Crystals next to a marked block take its colour and join; donuts at an exit leave.
	/// </summary>
	private bool MarkAll() {
		int order = MarkLines(0, 1, 0);
		order = MarkLines(1, 0, order);
		for (int r = 0; r < DIM; r++) {
			for (int c = 0; c < DIM; c++) {
				PZLevelBlockController block = levelBlocks[c, r];
				if (block is PZLevelBlockCrystal && block.Type == LevelBlockType.special_crystal && order > 0) {
					((PZLevelBlockCrystal)block).UpdateWithBoardReadyToClear(this, r, c);
					if (block.Type != LevelBlockType.special_crystal) {
						block.clearOrder = 1;
					}
				} else if (block != null && block.Type == LevelBlockType.special_purple && AtPurpleExit(r, c)) {
					block.clearOrder = 1;
					order = Mathf.Max(order, 1);
				}
			}
		}
		return order > 0;
	}

	private int MarkLines(int dr, int dc, int order) {
		for (int i = 0; i < DIM; i++) {
			for (int j = 0; j < DIM; ) {
				int r = dr == 0 ? i : j;
				int c = dr == 0 ? j : i;
				PZLevelBlockController block = LevelBlockControllerAt(r, c);
				int length = Matchable(block) ? 1 + Run(r, c, dr, dc, block.Type) : 1;
				if (length >= 3) {
					order++;
					if (length == 3) {
						block.playClear3 = wave + 1;
					} else if (length == 4) {
						block.playClear4 = wave + 1;
					} else {
						block.playClear5 = wave + 1;
					}
					for (int k = 0; k < length; k++) {
						PZLevelBlockController b = levelBlocks[c + k * dc, r + k * dr];
						if (b.clearOrder == 0) {
							b.clearOrder = order;
						}
						b.showGlow |= length == 4;
						b.showGlowStar |= length >= 5;
					}
				}
				j += length;
			}
		}
		return order;
	}

	/// <summary>
	/// A donut leaves at the bottom of the board, or over a disabled cell that lets donuts out (not
	/// one coded 97, nor a passthrough cell it would fall through).
	/// </summary>
	private bool AtPurpleExit(int r, int c) {
		return r == 0 || (!level.PositionEnabledAt(r - 1, c) && !level.positionPassThrough[c, r - 1] && level.positionPurpleClear[c, r - 1]);
	}

	/// <summary>
	/// Marked jailed blocks are set free; every other marked block clears.
	/// </summary>
	private void ClearMarked() {
		for (int r = 0; r < DIM; r++) {
			for (int c = 0; c < DIM; c++) {
				PZLevelBlockController block = levelBlocks[c, r];
				if (block != null && block.clearOrder > 0) {
					if (!block.Movable) {
						block.Movable = true;
						block.ResetClear();
					} else {
						if (Matchable(block)) {
							clearedCells.Add(new Vector2(r, c));
						}
						ClearBlock(r, c);
					}
				}
			}
		}
	}

	/// <summary>
	/// Takes the block out of the grid and clears it: points and enemy hits through the level, the
	/// block's own clear animation (flying to the enemy it hit), and the background cell under it
	/// queued to go off.
	/// </summary>
	private void ClearBlock(int r, int c) {
		PZLevelBlockController block = levelBlocks[c, r];
		levelBlocks[c, r] = null;
		GameObject boss = level.Cleared(block.Type, r, c, wave);
		if (boss != null) {
			block.subClearOrder = flights++;
		}
		clearWait = Mathf.Max(clearWait, Mathf.Max(0, block.clearOrder - 1) * 0.3f + 0.45f);
		block.StartCoroutine(block.Clear(boss));

		PZLevelBgCell cell = bgCells[c, r];
		if (cell != null && !(cell is PZLevelObstacleSwapper)) {
			bgCells[c, r] = null;
			cell.clearedType = block.Type;
			pendingCells.Add(cell);
		}
	}

	/// <summary>
	/// Hits the block at column c, row r, as power-ups do: a jailed block is set free, a tough one
	/// cracks or breaks, donuts stay, anything else clears.
	/// </summary>
	public void ClearBlockAt(int c, int r) {
		PZLevelBlockController block = LevelBlockControllerAt(r, c);
		if (block == null || block.Type == LevelBlockType.special_purple) {
			return;
		}
		if (!block.Movable) {
			block.Movable = true;
		} else if (!Crack(block)) {
			ClearBlock(r, c);
		}
	}

	/// <summary>
	/// A tough block with hits left loses one (2Hit becomes 1Hit, 1Hit becomes tough) and answers
	/// true; a plain tough block answers false and breaks.
	/// </summary>
	private bool Crack(PZLevelBlockController block) {
		if (block.Type != LevelBlockType.special_tough_1Hit && block.Type != LevelBlockType.special_tough_2Hit) {
			return false;
		}
		block.Type = block.Type == LevelBlockType.special_tough_2Hit ? LevelBlockType.special_tough_1Hit : LevelBlockType.special_tough;
		block.GetComponent<SpriteRenderer>().sprite = SpecialSprite(block.Type);
		PlayShatter2ParticlesOn(block.transform.position);
		block.ScaleUpDown();
		return true;
	}

	/// <summary>
	/// Ends a wave: the background cells set off go in turn (their clears may set off more), tough
	/// blocks next to a cell cleared by a line take one hit, and the clear animations get their time.
	/// </summary>
	private IEnumerator FinishWave() {
		while (pendingCells.Count > 0 || clearedCells.Count > 0) {
			while (pendingCells.Count > 0) {
				PZLevelBgCell cell = pendingCells[0];
				pendingCells.RemoveAt(0);
				yield return new WaitForSeconds(cell.triggerTime);
				cell.TriggerOn(this);
			}
			List<PZLevelBlockController> hit = new List<PZLevelBlockController>();
			foreach (Vector2 at in clearedCells) {
				int r = (int)at.x;
				int c = (int)at.y;
				foreach (PZLevelBlockController block in new PZLevelBlockController[] { LevelBlockControllerAt(r - 1, c), LevelBlockControllerAt(r + 1, c), LevelBlockControllerAt(r, c - 1), LevelBlockControllerAt(r, c + 1) }) {
					if (block != null && IsTough(block.Type) && !hit.Contains(block)) {
						hit.Add(block);
					}
				}
			}
			clearedCells.Clear();
			foreach (PZLevelBlockController block in hit) {
				Vector2 at = CellOf(block);
				ClearBlockAt((int)at.y, (int)at.x);
			}
		}
		flights = 0;
		if (clearWait > 0f) {
			yield return new WaitForSeconds(clearWait);
		}
		clearWait = 0f;
	}

	#endregion

	#region Falling

	/// <summary>
	/// Blocks fall down their column into the enabled cells, through passthrough cells; any other
	/// disabled cell holds up what is above it. Each stretch of a column is topped up with new blocks
	/// from the colour bag, dropping in from above the stretch.
	/// </summary>
	private IEnumerator Fall() {
		float wait = 0f;
		for (int c = 0; c < DIM; c++) {
			for (int r = 0; r < DIM; r++) {
				List<int> cells = new List<int>();
				for (; r < DIM && (level.PositionEnabledAt(r, c) || level.positionPassThrough[c, r]); r++) {
					if (level.PositionEnabledAt(r, c)) {
						cells.Add(r);
					}
				}
				wait = Mathf.Max(wait, FillStretch(c, cells, r));
			}
		}
		if (wait > 0f) {
			yield return new WaitForSeconds(wait);
		}
	}

	private float FillStretch(int c, List<int> cells, int top) {
		List<PZLevelBlockController> blocks = new List<PZLevelBlockController>();
		List<int> from = new List<int>();
		foreach (int r in cells) {
			if (levelBlocks[c, r] != null) {
				blocks.Add(levelBlocks[c, r]);
				from.Add(r);
				levelBlocks[c, r] = null;
			}
		}
		float wait = 0f;
		for (int i = 0; i < cells.Count; i++) {
			PZLevelBlockController block;
			if (i < blocks.Count) {
				block = blocks[i];
			} else {
				block = NewBlock(basicBlockPrefab, PositionFor(top + i - blocks.Count, c));
				block.Type = level.ShufledBlockType();
			}
			levelBlocks[c, cells[i]] = block;
			if (i >= blocks.Count || from[i] != cells[i]) {
				BFMoveAnimator mover = block.GetComponent<BFMoveAnimator>();
				// The lowest block that falls sounds its landing.
				mover.playSfxOnEnd = wait == 0f;
				wait = Mathf.Max(wait, mover.AnimatedMoveBounceTo(PositionFor(cells[i], c)));
			}
		}
		return wait;
	}

	#endregion

	#region Shuffle

	/// <summary>
	/// Shuffles the colour blocks that can move; free is a shuffle no power-up paid for, which the
	/// board announces itself.
	/// </summary>
	public IEnumerator AnimatedShuffleBoard(bool free) {
		shuffling = true;
		InputEnabled = false;
		if (free) {
			BFScenesManager.SharedInstance.OpenAnnouncement(Language.Get("MsgShuffling"));
		}
		yield return new WaitForSeconds(0.5f);
		Shuffle();
		yield return new WaitForSeconds(PlaceAll() + 0.1f);
		shuffling = false;
	}

	/// <summary>
	/// Deals the colour blocks that can move over their cells again, cell by cell from the bottom,
	/// each cell taking a random block that makes no line there, until a deal leaves a swap possible
	/// (or 50 deals have passed).
	/// </summary>
	private void Shuffle() {
		List<Vector2> cells = new List<Vector2>();
		List<PZLevelBlockController> blocks = new List<PZLevelBlockController>();
		for (int r = 0; r < DIM; r++) {
			for (int c = 0; c < DIM; c++) {
				if (CanSwap(levelBlocks[c, r]) && Matchable(levelBlocks[c, r])) {
					cells.Add(new Vector2(r, c));
					blocks.Add(levelBlocks[c, r]);
				}
			}
		}
		for (int tries = 0; tries < 50; tries++) {
			foreach (Vector2 cell in cells) {
				levelBlocks[(int)cell.y, (int)cell.x] = null;
			}
			List<PZLevelBlockController> left = new List<PZLevelBlockController>(blocks);
			foreach (Vector2 cell in cells) {
				int r = (int)cell.x;
				int c = (int)cell.y;
				int start = Random.Range(0, left.Count);
				int pick = start;
				for (int k = 0; k < left.Count; k++) {
					levelBlocks[c, r] = left[(start + k) % left.Count];
					if (!HasMatchAt(r, c)) {
						pick = (start + k) % left.Count;
						break;
					}
				}
				levelBlocks[c, r] = left[pick];
				left.RemoveAt(pick);
			}
			if (!AnyMatch() && HasPossibleMove()) {
				return;
			}
		}
	}

	/// <summary>
	/// Moves every block to its cell; answers how long that takes.
	/// </summary>
	private float PlaceAll() {
		float wait = 0f;
		for (int r = 0; r < DIM; r++) {
			for (int c = 0; c < DIM; c++) {
				if (levelBlocks[c, r] != null) {
					wait = Mathf.Max(wait, levelBlocks[c, r].GetComponent<BFMoveAnimator>().AnimatedMoveTo(PositionFor(r, c)));
				}
			}
		}
		return wait;
	}

	private bool AnyMatch() {
		for (int r = 0; r < DIM; r++) {
			for (int c = 0; c < DIM; c++) {
				if (HasMatchAt(r, c)) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Whether a swap of two neighbours makes a line, trying each one in the grid.
	/// </summary>
	private bool HasPossibleMove() {
		for (int r = 0; r < DIM; r++) {
			for (int c = 0; c < DIM; c++) {
				for (int d = 0; d < 2; d++) {
					int r2 = r + d;
					int c2 = c + 1 - d;
					PZLevelBlockController a = levelBlocks[c, r];
					PZLevelBlockController b = LevelBlockControllerAt(r2, c2);
					if (CanSwap(a) && CanSwap(b)) {
						levelBlocks[c, r] = b;
						levelBlocks[c2, r2] = a;
						bool match = HasMatchAt(r, c) || HasMatchAt(r2, c2);
						levelBlocks[c, r] = a;
						levelBlocks[c2, r2] = b;
						if (match) {
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	#endregion

	#region Blocks and cells

	public PZLevelBlockController LevelBlockControllerAt(int r, int c) {
		if (r >= 0 && r < DIM && c >= 0 && c < DIM) {
			return levelBlocks[c, r];
		}
		return null;
	}

	private List<PZLevelBlockController> AllBlocks() {
		List<PZLevelBlockController> blocks = new List<PZLevelBlockController>();
		foreach (PZLevelBlockController block in levelBlocks) {
			if (block != null) {
				blocks.Add(block);
			}
		}
		return blocks;
	}

	/// <summary>
	/// (row, column) of a block in the grid.
	/// </summary>
	private Vector2 CellOf(PZLevelBlockController block) {
		for (int r = 0; r < DIM; r++) {
			for (int c = 0; c < DIM; c++) {
				if (levelBlocks[c, r] == block) {
					return new Vector2(r, c);
				}
			}
		}
		return new Vector2(-1, -1);
	}

	private PZLevelBlockController NewBlock(PZLevelBlockController prefab, Vector3 position) {
		PZLevelBlockController block = Instantiate(prefab, position, Quaternion.identity) as PZLevelBlockController;
		block.transform.parent = transform;
		block.transform.localScale *= adjustScale;
		block.ComputeScaleUpDownSize();
		return block;
	}

	private Sprite SpecialSprite(LevelBlockType type) {
		switch (type) {
			case LevelBlockType.special_tough_1Hit:
				return tough1HitSprite;
			case LevelBlockType.special_tough_2Hit:
				return tough2HitSprite;
			case LevelBlockType.special_purple:
				return purpleSprite;
		}
		return toughSprite;
	}

	/// <summary>
	/// Puts a block of the given type at (r, c), replacing the one there. An infection or a jail
	/// keeps the colour of the block it lands on (a random one where there is none); infected blocks
	/// count down from the level's infection counter.
	/// </summary>
	public PZLevelBlockController SpawnBlock(LevelBlockType type, int r, int c) {
		PZLevelBlockController old = levelBlocks[c, r];
		LevelBlockType colour = Matchable(old) ? old.Type : level.ShufledBlockType();
		PZLevelBlockController block;
		if (type >= LevelBlockType.special_infect_tough && type <= LevelBlockType.special_infect_crystal) {
			PZLevelBlockInfected infected = (PZLevelBlockInfected)NewBlock(infectedBlockPrefab, PositionFor(r, c));
			infected.infectionType = type;
			infected.counter = level.baseInfectionCounter;
			infected.Type = colour;
			infected.UpdateCounter();
			block = infected;
		} else if (type == LevelBlockType.special_crystal) {
			block = NewBlock(crystalBlockPrefab, PositionFor(r, c));
			block.Type = type;
		} else {
			block = NewBlock(basicBlockPrefab, PositionFor(r, c));
			if (type == LevelBlockType.special_immovable) {
				block.Type = colour;
				block.Movable = false;
			} else {
				block.Type = type;
				if (type > LevelBlockType.basic_6) {
					block.GetComponent<SpriteRenderer>().sprite = SpecialSprite(type);
				}
			}
		}
		if (old != null) {
			Destroy(old.gameObject);
		}
		levelBlocks[c, r] = block;
		return block;
	}

	public PZLevelBgCell SpawnBgCell(BgCellType type, int r, int c) {
		PZLevelBgCell prefab = swapperCellPrefab;
		switch (type) {
			case BgCellType.powerup_horizontal:
				prefab = horizontalCellPrefab;
				break;
			case BgCellType.powerup_vertical:
				prefab = verticalCellPrefab;
				break;
			case BgCellType.powerup_cross:
				prefab = crossCellPrefab;
				break;
			case BgCellType.powerup_all_color:
				prefab = allColorCellPrefab;
				break;
		}
		PZLevelBgCell cell = Instantiate(prefab, PositionFor(r, c), Quaternion.identity) as PZLevelBgCell;
		cell.transform.parent = transform;
		cell.transform.localScale *= adjustScale;
		cell.r = r;
		cell.c = c;
		cell.type = type;
		bgCells[c, r] = cell;
		cell.AnimateSpawn();
		return cell;
	}

	/// <summary>
	/// An infection ran out: the block turns into what it carried, in the same cell.
	/// </summary>
	public void ReplaceInfectedBlock(PZLevelBlockInfected block, LevelBlockType type) {
		Vector2 at = CellOf(block);
		if (at.x >= 0) {
			SpawnBlock(type, (int)at.x, (int)at.y).ScaleUpDown();
		}
	}

	public bool isBlockInfected(PZLevelBlockController block) {
		return block is PZLevelBlockInfected && ((PZLevelBlockInfected)block).counter > 0;
	}

	public Vector3 PositionFor(int r, int c) {
		return PositionForFloat(r, c);
	}

	/// <summary>
	/// World position of a cell, fractions allowed; the board's centre cell (4, 4) is at the board's
	/// own position.
	/// </summary>
	public Vector3 PositionForFloat(float r, float c) {
		float size = CELL_SIZE * adjustScale;
		return transform.position + new Vector3((c - DIM / 2) * size, (r - DIM / 2) * size, 0f);
	}

	#endregion

	#region Effects

	public void PlayBlockFall() {
		blockFallAudio.PlayOneShot(blockFallAudio.clip);
	}

	public void PlayMinionAttack() {
		minionAttackAudio.Play();
	}

	public void PlaySparkleLines() {
		sparkleLines.Play();
	}

	private void PlayParticles(ParticleSystem prefab, Vector3 position, Color color) {
		ParticleSystem particles = Instantiate(prefab, position, Quaternion.identity) as ParticleSystem;
		particles.transform.parent = transform;
		particles.renderer.material.color = color;
		particles.Play();
		Destroy(particles.gameObject, 1f);
	}

	public void PlayParticlesOn(Vector3 position, Color color) {
		PlayParticles(particlesPrefab, position, color);
	}

	public void PlayShatter2ParticlesOn(Vector3 position) {
		PlayParticles(shatterParticlesPrefab, position, PZLevelBlockController.ParticleBlockColor(LevelBlockType.special_tough));
	}

	public void PlayChocolateParticlesOn(Vector3 position) {
		PlayParticles(chocolateParticlesPrefab, position, Color.white);
	}

	public void PlayCrystalParticlesOn(Vector3 position) {
		PlayParticles(crystalParticlesPrefab, position, Color.white);
	}

	private SpriteRenderer Glow(SpriteRenderer prefab, Vector3 position, Color color, float grow) {
		SpriteRenderer glow = Instantiate(prefab, position, Quaternion.identity) as SpriteRenderer;
		glow.transform.parent = transform;
		glow.transform.localScale *= adjustScale;
		glow.color = color;
		glow.GetComponent<BFScaleAnimator>().AnimatedScaleTo(glow.transform.localScale * grow);
		return glow;
	}

	public void PlayGlowOn(Vector3 position, Color color) {
		Glow(glowPrefab, position, color, 2f).GetComponent<BFFadeAnimator>().AnimatedFadeOut(true);
	}

	public void PlayGlowStarOn(Vector3 position, Color color) {
		Glow(glowStarPrefab, position, color, 3f).GetComponent<BFFadeAnimator>().AnimatedFadeOut(true);
	}

	/// <summary>
	/// Sends a glow from one point to another; answers how long the flight takes, in seconds.
	/// </summary>
	public float PlayGlowMove(Vector3 from, Vector3 to, Color color) {
		SpriteRenderer glow = Glow(glowPrefab, from, color, 1f);
		BFMoveAnimator mover = glow.GetComponent<BFMoveAnimator>();
		mover.AnimSpeed = 8f;
		float flight = mover.AnimatedMoveEasyInTo(to);
		Destroy(glow.gameObject, flight + 0.1f);
		glowsLanded = Mathf.Max(glowsLanded, Time.time + flight);
		return flight;
	}

	#endregion
}
