/*
 * Runs per-level tutorials on a puzzle board. ShowTutorialLayer picks a preset from the level's
 * tutorialCode and a step counter. Each preset dims the board with a grid of tile overlays, hides
 * overlays over chosen cells, resizes four GUI strips, places the text panel and may add a moving
 * hand. Initialize must run before anything else, because it finds the board and the layout scale.
 * ClearTutorialLayer removes all of this, and CloseTutorial clears the screen and then moves on to
 * the next step.
 */
using UnityEngine;
using System.Collections;

public class PZTutorialController : MonoBehaviour {
	
	public MonoBehaviour handPrefab;
	public SpriteRenderer tileOverlayPrefab;
	/// <summary>
	/// Holds the 11 by 11 tile overlays in creation order, rows outer and columns inner.
	/// SetTileState depends on this order to compute its index.
	/// </summary>
	public ArrayList tileOverlays = new ArrayList();
	
	public dfTextureSprite rightTopOverlay;
	public dfTextureSprite leftTopOverlay;
	public dfTextureSprite rightBottomOverlay;
	public dfTextureSprite leftBottomOverlay;
		
	public dfButton closeTutorialButton;
	
	public dfPanel topPanel;
	public dfPanel tutorialPanel;
	public dfLabel mainLabel;
	
	private PZBoardController board = null;

	/// <summary>
	/// Counts the calls to ShowTutorialLayer since Initialize. It also goes up on calls that show
	/// nothing.
	/// </summary>
	private int tutorialStep = 0;
	/// <summary>
	/// Strip widths and x positions are written for a 720-unit layout and multiplied by this value.
	/// For example, a 1080-wide top panel gives 1.5.
	/// </summary>
	private float aspetRatioFix = 1;
	private MonoBehaviour hand = null;
	
	public void Initialize () {
		
		aspetRatioFix = topPanel.Width/720f;
		
		// PZAIBoardController is stored in a PZBoardController variable, so it must derive from
		// it. A board is needed right away, because ClearTutorialLayer uses it.
		board = GetComponent<PZBoardController>();
		if(board == null) {
			board = GetComponent<PZAIBoardController>();
		}
		
		tutorialStep = 0;
		ClearTutorialLayer();
	}
	
	/// <summary>
	/// Rebuilds the dimming layer from scratch. Old overlays are destroyed, the four strips are
	/// shown, both right strips are set to zero width and both left strips to the full scaled 720
	/// width, and an 11 by 11 grid of overlays is created. Presets then narrow strips and hide
	/// single overlays.
	/// </summary>
	private void ShowTutorialOverlays () {
		foreach(SpriteRenderer tileOverlay in tileOverlays) {
			if(tileOverlay != null) {
				Destroy(tileOverlay.gameObject);
			}
		}
		
 		this.tileOverlays = new ArrayList();

		rightTopOverlay.gameObject.SetActive(true);
		leftTopOverlay.gameObject.SetActive(true);
		rightBottomOverlay.gameObject.SetActive(true);
		leftBottomOverlay.gameObject.SetActive(true);
		
		rightTopOverlay.Width = 0;		
		// Right strips are anchored to the right edge at x = 721 × fix − width. With fix 1 and
		// width 300, the strip spans 421 to 721.
		rightTopOverlay.RelativePosition = new Vector3(721*aspetRatioFix - rightTopOverlay.Width, rightTopOverlay.RelativePosition.y);
		
		leftTopOverlay.Width = 720*aspetRatioFix;
		
		rightBottomOverlay.Width = 0;		
		rightBottomOverlay.RelativePosition = new Vector3(721*aspetRatioFix - rightBottomOverlay.Width, rightBottomOverlay.RelativePosition.y);

		leftBottomOverlay.Width = 720*aspetRatioFix;
		
		tutorialPanel.gameObject.SetActive(true);
		
		// Darkens the board background while a tutorial is shown. ClearTutorialLayer restores it
		// to white.
		board.backgroundSpriteRenderer.color = new Color(.12f,.12f,.12f);
		
		// Indices -1 to 9 give 11 cells per axis, one past index 0 on each side. This must match
		// gridWidth in SetTileState.
		for(int i=-1; i<10; i++) {
			for(int j=-1; j<10; j++) {
				SpriteRenderer overlay = Instantiate(tileOverlayPrefab, gameObject.transform.position, gameObject.transform.rotation) as SpriteRenderer;
				// Multiplies the prefab scale by the board's adjustScale, so overlays scale with
				// the board.
				overlay.transform.localScale = overlay.transform.localScale * board.adjustScale;
				overlay.transform.parent = gameObject.transform;
		        overlay.transform.position = board.PositionFor(i, j);
				overlay.gameObject.SetActive(true);
				this.tileOverlays.Add(overlay);
			}
		}
	}
	
	/// <summary>
	/// Removes everything a preset shows: the hand, every tile overlay, the four strips, the panel
	/// and the close button. It also restores the white background. Initialize calls it when
	/// nothing is shown yet, which works because the hand and the overlays are null-checked.
	/// </summary>
	public void ClearTutorialLayer () {
		
		if(hand != null) {
			Destroy(hand.gameObject);
			hand = null;
		}
		

		closeTutorialButton.gameObject.SetActive(false);
		
		foreach(SpriteRenderer tileOverlay in tileOverlays) {
			if(tileOverlay != null) {
				Destroy(tileOverlay.gameObject);
			}
		}
		
		this.tileOverlays = new ArrayList();
		
		
		rightTopOverlay.gameObject.SetActive(false);
		leftTopOverlay.gameObject.SetActive(false);
		rightBottomOverlay.gameObject.SetActive(false);
		leftBottomOverlay.gameObject.SetActive(false);
		tutorialPanel.gameObject.SetActive(false);

		board.backgroundSpriteRenderer.color = Color.white;
	}
	
	/// <summary>
	/// Shows the preset for the current tutorialCode and step, and returns whether one was shown. A
	/// false result means nothing was drawn on this call, but the step still advances.
	/// </summary>
	public bool ShowTutorialLayer () {
		
		bool hasTutorial = false;


		switch(board.level.tutorialCode) {
			
		case 1:
			if(tutorialStep == 0) {
				ShowTutorial_1_1();
				hasTutorial = true;
			} else if(tutorialStep == 1) {
				ShowTutorial_1_2();
				hasTutorial = true;
			}
			break;
			
		// Code 2 shows nothing at step 1. Its second screen appears only at step 2, the third
		// call.
		case 2:
			if(tutorialStep == 0) {
				ShowTutorial_2_1();
				hasTutorial = true;
			} else if(tutorialStep == 2) {
				ShowTutorial_2_2();
				hasTutorial = true;
			}
			break;
			
		case 3:
			if(tutorialStep == 0) {
				ShowTutorial_3_1();
				hasTutorial = true;
			} else if(tutorialStep == 1) {
				ShowTutorial_3_2();
				hasTutorial = true;
			}
			break;
			
		case 4:
			if(tutorialStep == 0) {
				ShowTutorial_4_1();
				hasTutorial = true;
			} else if(tutorialStep == 1) {
				ShowTutorial_4_2();
				hasTutorial = true;
			}
			break;
			
		case 5:
			if(tutorialStep == 0) {
				ShowTutorial_5_1();
				hasTutorial = true;
			} else if(tutorialStep == 1) {
				ShowTutorial_5_2();
				hasTutorial = true;
			}
			break;
			
		case 6:
			if(tutorialStep == 0) {
				ShowTutorial_6_1();
				hasTutorial = true;
			}
			break;
			
		case 7:
			if(tutorialStep == 0) {
				ShowTutorial_7_1();
				hasTutorial = true;
			} else if(tutorialStep == 1) {
				ShowTutorial_7_2();
				hasTutorial = true;
			} else if(tutorialStep == 2) {
				ShowTutorial_7_3();
				hasTutorial = true;
			}
			break;
			
		case 8:
			if(tutorialStep == 0) {
				ShowTutorial_8_1();
				hasTutorial = true;
			} else if(tutorialStep == 1) {
				ShowTutorial_8_2();
				hasTutorial = true;
			}
			break;
			
		case 9:
			if(tutorialStep == 0) {
				ShowTutorial_9_1();
				hasTutorial = true;
			} else if(tutorialStep == 1) {
				ShowTutorial_9_2();
				hasTutorial = true;
			}
			break;
			
		case 10:
			if(tutorialStep == 0) {
				ShowTutorial_10_1();
				hasTutorial = true;
			} else if(tutorialStep == 1) {
				ShowTutorial_10_2();
				hasTutorial = true;
			}
			break;
			
		case 11:
			if(tutorialStep == 0) {
				ShowTutorial_11_1();
				hasTutorial = true;
			} else if(tutorialStep == 1) {
				ShowTutorial_11_2();
				hasTutorial = true;
			}
			break;		
			
		case 12:
			if(tutorialStep == 0) {
				ShowTutorial_12_1();
				hasTutorial = true;
			} 			
			break;
		case 13:
			if(tutorialStep == 0) {
				ShowTutorial_13_1();
				hasTutorial = true;
			} else if(tutorialStep == 1) {
				ShowTutorial_13_2();
				hasTutorial = true;
			}
			break;	
		// Codes outside 1 to 13 never show a tutorial. Codes 6 and 12 have one screen, and code 7
		// has three.
		default:
			break;	
		}
		
		// Runs after the switch on every call, so each call moves to the next step, whatever was
		// shown.
		tutorialStep++;
		
		return hasTutorial;
	}
	
	#region level Tutorials presets

	/// <summary>
	/// Shows or hides the overlay over board cell (r, c). It must be called after
	/// ShowTutorialOverlays has built the grid, with r and c from -1 to 9. Hiding an overlay leaves
	/// that cell undimmed.
	/// </summary>
	private void SetTileState (bool state, int r, int c) {
		
		int gridWidth = 11;
	
		r++;
		c++;
		
		// The +1 shift maps -1 to index 0. For example, cell (4, 3) gives (3+1) + (4+1) × 11 = 59.
		SpriteRenderer tile = tileOverlays[c+r*gridWidth] as SpriteRenderer;
		
		tile.gameObject.SetActive(state);
	}
	
	/// <summary>
	/// Spawns the hand at cell (r, c) under this object, scaled with the board, and starts its
	/// BFMoveLoopAnimator toward (target_r, target_c). The instance is kept in hand so that
	/// ClearTutorialLayer can destroy it.
	/// </summary>
	private void ShowHand (int r, int c, int target_r, int target_c) {
		hand = Instantiate(handPrefab, gameObject.transform.position, gameObject.transform.rotation) as MonoBehaviour;
		hand.transform.localScale = hand.transform.localScale * board.adjustScale;
		hand.transform.parent = gameObject.transform;
		hand.transform.position = board.PositionFor(r, c);
		hand.gameObject.SetActive(true);
		
		Vector2 targetPoint = board.PositionFor(target_r, target_c);
		hand.GetComponent<BFMoveLoopAnimator>().AnimatedMoveTo(targetPoint);
	}
	
	/// <summary>
	/// Clears the current screen and then asks for the next step. The returned flag is ignored, so
	/// if no step remains the layer simply stays cleared.
	/// </summary>
	public void CloseTutorial () {
		
		ClearTutorialLayer();

		ShowTutorialLayer();
	}
	
	private void ShowTutorial_1_1 () {
		
		// Every preset first calls ShowTutorialOverlays, because SetTileState indexes the grid
		// that call builds.
		ShowTutorialOverlays();
		
		SetTileState(false, 3, 4);
		SetTileState(false, 4, 3);
		SetTileState(false, 4, 4);
		SetTileState(false, 5, 4);
		
		// Panel positions are given in unscaled layout units, unlike the strip widths and x
		// positions, which are multiplied by aspetRatioFix.
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952.0f );
		
		mainLabel.Text = Language.Get("Tutorial_1_1");
		
		ShowHand(4, 3, 4, 4);
		
	}
	
	/// <summary>
	/// No cell is uncovered here. The whole board stays dimmed, and only the top strips are
	/// narrowed.
	/// </summary>
	private void ShowTutorial_1_2 () {
		
		ShowTutorialOverlays();
		
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 180.0f );
		
		mainLabel.Text = Language.Get("Tutorial_1_2");
		
		// Scaled width 300 puts the top-right strip at x 421 to 721 in layout units.
		rightTopOverlay.Width = 300*aspetRatioFix;
		rightTopOverlay.RelativePosition = new Vector3(721*aspetRatioFix - rightTopOverlay.Width, rightTopOverlay.RelativePosition.y);
		
		leftTopOverlay.Width = 300*aspetRatioFix;
		
		// This screen shows the close button, but step 0 (1_1) does not.
		this.closeTutorialButton.gameObject.SetActive(true);
		
	}
	
	private void ShowTutorial_2_1 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 4, 2);
		SetTileState(false, 5, 2);
		SetTileState(false, 6, 2);
		
		SetTileState(false, 4, 3);
		SetTileState(false, 5, 3);
		SetTileState(false, 6, 3);
		SetTileState(false, 7, 3);
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952 );
		
		mainLabel.Text = Language.Get("Tutorial_2_1");
		
		ShowHand(7, 3, 6, 3);
		
	}
	
	/// <summary>
	/// Instead of fixed cells, uncovers every infected block on the board. Only cells 0 to DIM−1
	/// are checked, so the -1 border stays dimmed.
	/// </summary>
	private void ShowTutorial_2_2 () {
		
		ShowTutorialOverlays();
		
		for(int i=0; i<PZBoardController.DIM; i++) {
			for(int j=0; j<PZBoardController.DIM; j++) {
				// levelBlocks is read as [j, i] while the tile is passed as (i, j), so the first
				// index of levelBlocks is matched to the column.
				PZLevelBlockController block = board.levelBlocks[j, i];
				if(block != null && board.isBlockInfected(block)) {
					SetTileState(false, i, j);
				}
			}
		}
		
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952.0f );
		
		mainLabel.Text = Language.Get("Tutorial_2_2");
		
		this.closeTutorialButton.gameObject.SetActive(true);
		
	}
	
	private void ShowTutorial_3_1 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 1, 4);
		SetTileState(false, 2, 5);
		SetTileState(false, 3, 4);
		SetTileState(false, 2, 4);
		SetTileState(false, 4, 4);
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952 );
		
		mainLabel.Text = Language.Get("Tutorial_3_1");
		
		ShowHand(2, 5, 2, 4);

	}
	
	private void ShowTutorial_3_2 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 2, 2);
		SetTileState(false, 2, 3);
		
		SetTileState(false, 3, 4);
		SetTileState(false, 2, 4);
		
		SetTileState(false, 2, 5);
		SetTileState(false, 2, 6);
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952 );
		
		mainLabel.Text = Language.Get("Tutorial_3_2");
		
		ShowHand(3, 4, 2, 4);
		
		this.closeTutorialButton.gameObject.SetActive(true);

	}
	
	private void ShowTutorial_4_1 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 4, 2);
		SetTileState(false, 4, 3);
		SetTileState(false, 3, 4);
		SetTileState(false, 4, 4);
		SetTileState(false, 4, 5);
		SetTileState(false, 4, 6);
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952 );
		
		mainLabel.Text = Language.Get("Tutorial_4_1");
		
		ShowHand(3, 4, 4, 4);
	}
	
	/// <summary>
	/// Besides four fixed cells, uncovers every block of type basic_5, using the same [j, i] to (i,
	/// j) mapping as 2_2.
	/// </summary>
	private void ShowTutorial_4_2 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 4, 3);
		SetTileState(false, 4, 4);
		SetTileState(false, 4, 5);
		SetTileState(false, 5, 4);
		
		for(int i=0; i<PZBoardController.DIM; i++) {
			for(int j=0; j<PZBoardController.DIM; j++) {
				PZLevelBlockController block = board.levelBlocks[j, i];
				// The null check comes before the Type read, so empty cells are skipped.
				if(block != null && block.Type == LevelBlockType.basic_5) {
					SetTileState(false, i, j);
				}
			}
		}
		
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952.0f );
		
		mainLabel.Text = Language.Get("Tutorial_4_2");
		
		ShowHand(5, 4, 4, 4);
		
		this.closeTutorialButton.gameObject.SetActive(true);
		
	}
	
	private void ShowTutorial_5_1 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 0, 4);
		SetTileState(false, 1, 4);
		SetTileState(false, 2, 4);
		SetTileState(false, 3, 4);
		
		SetTileState(false, 2, 3);
		SetTileState(false, 2, 5);
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 452.0f );
		
		mainLabel.Text = Language.Get("Tutorial_5_1");
		
		ShowHand(3, 4, 2, 4);
		
	}
	
	private void ShowTutorial_5_2 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 2, 3);
		SetTileState(false, 2, 4);
		SetTileState(false, 2, 5);
		SetTileState(false, 3, 4);
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 452.0f );
		
		mainLabel.Text = Language.Get("Tutorial_5_2");
		
		ShowHand(3, 4, 2, 4);
		
		this.closeTutorialButton.gameObject.SetActive(true);
		
	}
	
	private void ShowTutorial_6_1 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 3, 4);
		SetTileState(false, 4, 4);
		SetTileState(false, 4, 5);
		SetTileState(false, 5, 4);
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952.0f );
		
		mainLabel.Text = Language.Get("Tutorial_6_1");
		
		ShowHand(4, 5, 4, 4);

	}
	
	/// <summary>
	/// Dims the whole board, narrows both top strips to 280 scaled units and shows the close
	/// button.
	/// </summary>
	private void ShowTutorial_7_1 () {
		
		ShowTutorialOverlays();
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 195 );
		
		mainLabel.Text = Language.Get("Tutorial_7_1");

		rightTopOverlay.Width = 280*aspetRatioFix;
		rightTopOverlay.RelativePosition = new Vector3(721*aspetRatioFix - rightTopOverlay.Width, rightTopOverlay.RelativePosition.y);
		
		leftTopOverlay.Width = 280*aspetRatioFix;
		
		this.closeTutorialButton.gameObject.SetActive(true);
		
		// Raises clearOneEffectCount from 0 to 1 only when it is 0. A player who already has some
		// keeps the same count.
		if(BFPlayer.Instance.clearOneEffectCount == 0) {
			BFPlayer.Instance.clearOneEffectCount++;
		}

	}
	
	/// <summary>
	/// Only the bottom strips change here, and this screen has no close button or hand.
	/// </summary>
	private void ShowTutorial_7_2 () {
		
		ShowTutorialOverlays();

		this.tutorialPanel.RelativePosition = new Vector3( 50 , 595 );
		
		mainLabel.Text = Language.Get("Tutorial_7_2");
		
		// Width 600 starts the bottom-right strip at x 121 in layout units. The bottom-left strip
		// is 20 wide.
		rightBottomOverlay.Width = 600*aspetRatioFix;
		rightBottomOverlay.RelativePosition = new Vector3(721*aspetRatioFix - rightBottomOverlay.Width, rightBottomOverlay.RelativePosition.y);

		leftBottomOverlay.Width = 20*aspetRatioFix;
	}
	
	/// <summary>
	/// Uncovers a single cell, (4, 2).
	/// </summary>
	private void ShowTutorial_7_3 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 4, 2);
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952 );
		
		mainLabel.Text = Language.Get("Tutorial_7_3");
		
		// Start and target are the same cell, so the hand is told to move to where it already is.
		ShowHand(4, 2, 4, 2);
	}
	
	private void ShowTutorial_8_1 () {
		
		ShowTutorialOverlays();
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 595 );
		
		mainLabel.Text = Language.Get("Tutorial_8_1");
		
		// Width 480 starts the bottom-right strip at x 241. The bottom-left strip is 140 wide.
		rightBottomOverlay.Width = 480*aspetRatioFix;
		rightBottomOverlay.RelativePosition = new Vector3(721*aspetRatioFix - rightBottomOverlay.Width, rightBottomOverlay.RelativePosition.y);

		leftBottomOverlay.Width = 140*aspetRatioFix;
		
		
		// Same 0-to-1 top-up as in 7_1, here for clearNineEffectCount.
		if(BFPlayer.Instance.clearNineEffectCount == 0) {
			BFPlayer.Instance.clearNineEffectCount++;
		}

	}
	
	private void ShowTutorial_8_2 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 4, 4);

		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952 );
		
		mainLabel.Text = Language.Get("Tutorial_8_2");
		
		ShowHand(4, 4, 4, 4);
		
	}
	
	private void ShowTutorial_9_1 () {
		
		ShowTutorialOverlays();
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 595 );
		
		mainLabel.Text = Language.Get("Tutorial_9_1");

		// Width 360 starts the bottom-right strip at x 361. The bottom-left strip is 260 wide.
		rightBottomOverlay.Width = 360*aspetRatioFix;
		rightBottomOverlay.RelativePosition = new Vector3(721*aspetRatioFix - rightBottomOverlay.Width, rightBottomOverlay.RelativePosition.y);

		leftBottomOverlay.Width = 260*aspetRatioFix;
		
		
		// Same 0-to-1 top-up, here for clearRowsEffectCount.
		if(BFPlayer.Instance.clearRowsEffectCount == 0) {
			BFPlayer.Instance.clearRowsEffectCount++;
		}
	}
	
	private void ShowTutorial_9_2 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 4, 4);
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952 );
		
		mainLabel.Text = Language.Get("Tutorial_9_2");
		
		ShowHand(4, 4, 4, 4);
		
	}
	
	private void ShowTutorial_10_1 () {
		
		ShowTutorialOverlays();
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 595 );
		
		mainLabel.Text = Language.Get("Tutorial_10_1");
		
		// Width 236 starts the bottom-right strip at x 485. The bottom-left strip is 376 wide.
		rightBottomOverlay.Width = 236*aspetRatioFix;
		rightBottomOverlay.RelativePosition = new Vector3(721*aspetRatioFix - rightBottomOverlay.Width, rightBottomOverlay.RelativePosition.y);

		leftBottomOverlay.Width = 376*aspetRatioFix;
		
		
		// Same 0-to-1 top-up, here for clearColorEffectCount.
		if(BFPlayer.Instance.clearColorEffectCount == 0) {
			BFPlayer.Instance.clearColorEffectCount++;
		}

	}
	
	private void ShowTutorial_10_2 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 6, 4);
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952 );
		
		mainLabel.Text = Language.Get("Tutorial_10_2");
		
		ShowHand(6, 4, 6, 4);
		
	}
	
	/// <summary>
	/// Same strip layout as 1_2 (both top strips at 300), but with the panel at y 195.
	/// </summary>
	private void ShowTutorial_11_1 () {
		
		
		ShowTutorialOverlays();
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 195 );
		
		mainLabel.Text = Language.Get("Tutorial_11_1");
		
		rightTopOverlay.Width = 300*aspetRatioFix;
		rightTopOverlay.RelativePosition = new Vector3(721*aspetRatioFix - rightTopOverlay.Width, rightTopOverlay.RelativePosition.y);
		
		leftTopOverlay.Width = 300*aspetRatioFix;
		
		this.closeTutorialButton.gameObject.SetActive(true);
		
	}
	
	/// <summary>
	/// Uncovers the 3 by 3 square of rows 3 to 5 and columns 3 to 5, with no hand.
	/// </summary>
	private void ShowTutorial_11_2 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 3, 3);
		SetTileState(false, 3, 4);
		SetTileState(false, 3, 5);
		
		SetTileState(false, 4, 3);
		SetTileState(false, 4, 4);
		SetTileState(false, 4, 5);
		
		SetTileState(false, 5, 3);
		SetTileState(false, 5, 4);
		SetTileState(false, 5, 5);
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952 );
		
		mainLabel.Text = Language.Get("Tutorial_11_2");

		this.closeTutorialButton.gameObject.SetActive(true);

	}
	
	/// <summary>
	/// Uncovers only cell (6, 6) and places the panel near the top. No hand is shown.
	/// </summary>
	private void ShowTutorial_12_1 () {
		
		
		ShowTutorialOverlays();
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 195 );
		
		mainLabel.Text = Language.Get("Tutorial_12_1");
		
		SetTileState(false, 6, 6);
		
		this.closeTutorialButton.gameObject.SetActive(true);

	}
	
	/// <summary>
	/// Dims the whole board and shows only text and the close button. No cells are uncovered and no
	/// strips are narrowed.
	/// </summary>
	private void ShowTutorial_13_1 () {
		
		ShowTutorialOverlays();
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 195 );
		
		mainLabel.Text = Language.Get("Tutorial_13_1");
		
		this.closeTutorialButton.gameObject.SetActive(true);
		
	}
	
	/// <summary>
	/// Uncovers cells (5, 4), (6, 3), (6, 4) and (6, 5), the last screen for code 13.
	/// </summary>
	private void ShowTutorial_13_2 () {
		
		ShowTutorialOverlays();
		
		SetTileState(false, 6, 3);
		SetTileState(false, 6, 4);
		
		SetTileState(false, 5, 4);
		SetTileState(false, 6, 5);
		
		// The hand moves from the uncovered (5, 4) to the uncovered (6, 4).
		ShowHand (5, 4, 6, 4);
		
		this.tutorialPanel.RelativePosition = new Vector3( 50 , 952 );
		
		mainLabel.Text = Language.Get("Tutorial_13_2");
		
		this.closeTutorialButton.gameObject.SetActive(true);
	}
	
	#endregion

}
