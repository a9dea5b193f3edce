/*
 * Fills the level start popup for LevelNode. It reads the level's text file for the move limit and
 * up to three target block types and counts, then shows or hides the matching sprites and labels.
 * Setting LevelNode, or Start, calls Changed, which raises onStateChanged and redraws, so
 * LevelNode must be set before Start. FixTargetPos later centres whichever targets are active, and
 * EnterGameplay starts the level only when energy remains.
 */
using System;
using UnityEngine;

public class PZLevelStartController : MonoBehaviour {
	public event Action onStateChanged;
	public dfSprite target1Sprite;
	public dfSprite target2Sprite;
	public dfSprite target3Sprite;
	public dfLabel count1Label;
	public dfLabel count2Label;
	public dfLabel count3Label;
	public dfLabel movesLabel;
	
	private BFLevelNode _LevelNode;
	public BFLevelNode LevelNode {
		get { return _LevelNode; }
		set {
			_LevelNode = value;
			Changed();
		}
	}
	
	public string LevelString {
		get { return LevelNode.LevelString; }
	}
	
	public bool IsStar1Visible {
		get { return LevelNode.IsStar1Visible; }
	}
	
	public bool IsStar2Visible {
		get { return LevelNode.IsStar2Visible; }
	}
	
	public bool IsStar3Visible {
		get { return LevelNode.IsStar3Visible; }
	}
	
	public void EnterGameplay () {
		// The level is recorded before the panel is popped and gameplay is entered. With no
		// energy, only the popup opens.
		if (BFPlayer.Instance.energy > 0) {
			BFPlayer.Instance.currentLevel = LevelNode.Level;
			BFScenesManager.SharedInstance.PopControl(GetComponent<dfPanel>());
			BFScenesManager.SharedInstance.EnterGameplay();
		} else {
			BFScenesManager.SharedInstance.OpenNoMoreEnergyPopup();
		}
	}
	
	public void Changed () {
		if (onStateChanged != null) {
			onStateChanged();
		}	
		DrawLevelDetails();
	}
	
	public void Start () {
		Changed();
	}
	
	public void OnEnable () {
		Invoke("FixTargetPos", 0.1f);
	}
	
	private void FixTargetPos () {
		// Tests from the third target down, assuming targets fill from the first. Target centres
		// sit 125 units apart around x 323.
		if (target3Sprite.gameObject.activeSelf) {
			target1Sprite.RelativePosition = new Vector3(198,28,0);
			target2Sprite.RelativePosition = new Vector3(323,28,0);
			target3Sprite.RelativePosition = new Vector3(448,28,0);
		} else if (target2Sprite.gameObject.activeSelf){
			target1Sprite.RelativePosition = new Vector3(260,28,0);
			target2Sprite.RelativePosition = new Vector3(385,28,0);
		} else {
			target1Sprite.RelativePosition = new Vector3(323,28,0);
		}
	}
	
	/// <summary>
	/// Cells per row in the level file, so the cell at row r, column c is at index c + 13 * r.
	/// </summary>
	private static int levelFileWidth = 13;
	
	private void DrawLevelDetails () {
		BFPlayer.Instance.currentLevel = LevelNode.Level;
		PZGardeFenMgr mgr = PZGardeFenMgr.SharedInstance;
		mgr.StartLevelExperiment ();
		TextAsset levelFile = (TextAsset)Resources.Load("Levels/Level"+LevelNode.Level, typeof(TextAsset));
		if (levelFile != null) {
			// Newlines become tabs so the whole grid is one flat list of cells.
			string levelTxt = levelFile.text.Replace("\n","\t");
			string[] cells = levelTxt.Split("\t"[0]);
			
			
			
			// Moves are at row 11, column 10 (index 153); a positive mgr.moves replaces them.
			int moves = int.Parse (cells[10 + 11 * levelFileWidth]);
			if (mgr.moves > 0) moves = mgr.moves;
			movesLabel.Text = Language.Get("LevelStartMaxMoves_1") + " " + moves + " " + Language.Get("LevelStartMaxMoves_2");
			
			
			// Target columns are 10, 11 and 12 of row 1, and row 7 holds the block type and row 8
			// the count, so target 1 reads indices 23, 101 and 114. A cell that is not an integer
			// makes int.Parse throw.
			int pos = 10 + levelFileWidth;
			if (int.Parse (cells[pos]) > 0) {
				LevelBlockType lbType = (LevelBlockType)(int.Parse (cells[pos + levelFileWidth * 6]));
				int requiredBlocks = int.Parse (cells[pos + levelFileWidth * 7]);
				count1Label.Text = requiredBlocks.ToString();
				target1Sprite.SpriteName = PZLevelBlockController.SpriteNameFor(lbType);
				count1Label.gameObject.SetActive(true);
				target1Sprite.gameObject.SetActive(true);
			} else {
				count1Label.gameObject.SetActive(false);
				target1Sprite.gameObject.SetActive(false);
			}
			
			pos ++;
			if (int.Parse (cells[pos]) > 0) {
				LevelBlockType lbType = (LevelBlockType)(int.Parse (cells[pos + levelFileWidth * 6]));
				int requiredBlocks = int.Parse (cells[pos + levelFileWidth * 7]);
				count2Label.Text = requiredBlocks.ToString();
				target2Sprite.SpriteName = PZLevelBlockController.SpriteNameFor(lbType);
				count2Label.gameObject.SetActive(true);
				target2Sprite.gameObject.SetActive(true);
			} else {
				count2Label.gameObject.SetActive(false);
				target2Sprite.gameObject.SetActive(false);
			}	
			
			pos ++;
			if (int.Parse (cells[pos]) > 0) {
				LevelBlockType lbType = (LevelBlockType)(int.Parse (cells[pos + levelFileWidth * 6]));
				int requiredBlocks = int.Parse (cells[pos + levelFileWidth * 7]);
				count3Label.Text = requiredBlocks.ToString();
				target3Sprite.SpriteName = PZLevelBlockController.SpriteNameFor(lbType);
				count3Label.gameObject.SetActive(true);
				target3Sprite.gameObject.SetActive(true);
			} else {
				count3Label.gameObject.SetActive(false);
				target3Sprite.gameObject.SetActive(false);
			}		
		}
	}
}
