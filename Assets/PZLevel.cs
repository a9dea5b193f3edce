/*
 * Reads a tab-separated level file into board masks and per-level settings, then drives up to
 * three PZBoss instances and the score, star and moves labels. Awake calls ConfigureLevel to load
 * the file for the player's current level. Reset must follow, since it parses the boss, move and
 * scoring fields from the loaded data and initialises each boss. During play the board calls
 * Cleared and FinishedCleared for removed blocks, DidCombo for combos and UpdateWithBoard once per
 * turn, and each of these forwards to the three boss slots. ShufledBlockType deals block colours
 * from a reshuffled deck holding two of each enabled colour.
 */
using System;
using UnityEngine;
using System.Collections;

public class PZLevel : MonoBehaviour 
{

  public TextAsset theLevelFile;
  public dfLabel levelLabel;
  public dfLabel pointsLabel;
  public dfLabel movesLabel;
  private string[] levelFields;
  /// <summary>
  /// Number of fields per file row; any cell is read at index row*13 + column.
  /// </summary>
  private static int levelFileWidth = 13;
  /// <summary>
  /// Indexed [column, row]; this 9-by-9 initializer requires DIM to be 9.
  /// </summary>
  public bool[,] positionEnabled = new bool[PZBoardController.DIM, PZBoardController.DIM] { {true, true, true, true, true, true, true, true, true},
                                                    {true, true, true, true, true, true, true, true, true},
                                                    {true, true, true, true, true, true, true, true, true},
                                                    {true, true, true, true, true, true, true, true, true},
                                                    {true, true, true, true, true, true, true, true, true},
                                                    {true, true, true, true, true, true, true, true, true},
                                                    {true, true, true, true, true, true, true, true, true},
                                                    {true, true, true, true, true, true, true, true, true},
                                                    {true, true, true, true, true, true, true, true, true} };
                // Mark positions in red as non presentable
  public bool[,] positionPassThrough = new bool[PZBoardController.DIM, PZBoardController.DIM];
                // Mark positions in blue as passthrough
  public bool[,] positionPurpleClear = new bool[PZBoardController.DIM, PZBoardController.DIM] { {true, true, true, true, true, true, true, true, true},
                                                        {true, true, true, true, true, true, true, true, true},
                                                        {true, true, true, true, true, true, true, true, true},
                                                        {true, true, true, true, true, true, true, true, true},
                                                        {true, true, true, true, true, true, true, true, true},
                                                        {true, true, true, true, true, true, true, true, true},
                                                        {true, true, true, true, true, true, true, true, true},
                                                        {true, true, true, true, true, true, true, true, true},
                                                        {true, true, true, true, true, true, true, true, true} };

  public int baseInfectionCounter = 3;
	public int colorsEnabled = 6;
	public float starsDifficulty = 1;
	
	public dfSprite star1Sprite;
	public dfSprite star1fullSprite;
	
	public dfSprite star2Sprite;
	public dfSprite star2fullSprite;
	
	public dfSprite star3Sprite;
	public dfSprite star3fullSprite;
	
  public dfTweenVector3 moreMovesEnter;
  public bool moreMovesOpened = false;
  
  public bool highscore;
  
  /// <summary>
  /// Points gained since the last showComboPoints; acumR, acumC and count sum the cleared cell
  /// positions to give the label's average location.
  /// </summary>
  private int comboPoints = 0;
  
	private float acumR;
	private float acumC;
	private int count;
	public PZFloatingLabel comboPointsLabel;

  public void ConfigureLevel() {
    // If no file exists for the level, the masks and levelFields keep their previous values.
    theLevelFile = (TextAsset)Resources.Load("Levels/Level" + BFPlayer.Instance.currentLevel, typeof(TextAsset));
    moreMovesOpened = false;
    if(theLevelFile != null)
    {
      // Newlines become tabs, so the whole file splits into one flat list in which row k starts at
      // index k*levelFileWidth.
      levelFields = theLevelFile.text.Replace("\n","\t").Split("\t"[0]);
      
      for (int i = 0; i < PZBoardController.DIM; i++) {
        for (int j = 0; j < PZBoardController.DIM; j++) {
          // File row DIM-1-i feeds board row i, so the first file row is the top board row (row 8
          // with DIM 9).
          string aCell = levelFields[(PZBoardController.DIM-1 - i)*levelFileWidth + j];
          positionEnabled[j, i] = !aCell.Equals("99"); // Mark positions
          // Positions Red, Blue, Green (Non-Purple / Passthrough / NonClear Purple)
          if (aCell.Equals("97")) {
            positionEnabled[j, i] = false;
            positionPurpleClear[j, i] = false;
            positionPassThrough[j, i] = false;
          }
          else if (aCell.Equals("98")) {
            positionEnabled[j, i] = false;
            positionPassThrough[j, i] = true;
            positionPurpleClear[j, i] = true;
          }
          else {
            positionPassThrough[j, i] = false;
            positionPurpleClear[j, i] = true;
          }
        }
      }
    }
  }
  
  void Awake() {
    ConfigureLevel();
  }

  public PZBoss boss1;
  public PZBoss boss2;
  public PZBoss boss3;
  
  public bool usedCC;
  public bool usedCN;
  public bool usedCO;
  public bool usedCR;
  public bool usedMM;
  public bool usedS;
    
  public float movesLeft;
  public int maxMoves;
  public int points;
  public int tutorialCode;
  
  private int threeStarsPoints;
  
  /// <summary>
  /// Requires levelFields loaded by ConfigureLevel.
  /// </summary>
  public void Reset() {
    usedCC = false;
    usedCN = false;
    usedCO = false;
    usedCR = false;
    usedMM = false;
    usedS = false;
    bool isMajorBoss;
    
    int nextBossXOffset = 0;
    
    // Boss slot k reads column 10+k. Row 1 is both the enable flag and the turnsToInfect argument,
    // rows 2 to 7 give the remaining Init arguments in order, and row 8 gives the major flag.
    int infos = 10 + levelFileWidth;
    if (int.Parse(levelFields[infos]) > 0) {
      isMajorBoss = int.Parse(levelFields[infos + (levelFileWidth * 8)]) > 0;
      boss1.gameObject.SetActive(true);
      boss1.Init(                      int.Parse(levelFields[infos + (levelFileWidth * 1)]),
                                       int.Parse(levelFields[infos + (levelFileWidth * 2)]),
                                       (LevelBlockType)int.Parse(levelFields[infos + (levelFileWidth * 3)]),
                                       int.Parse(levelFields[infos + (levelFileWidth * 4)]),
                                       int.Parse(levelFields[infos + (levelFileWidth * 5)]),
                                       (LevelBlockType)int.Parse(levelFields[infos + (levelFileWidth * 6)]),
                                       int.Parse(levelFields[infos + (levelFileWidth * 7)]),
                                       isMajorBoss);
      nextBossXOffset++;
    } else {
      boss1.gameObject.SetActive(false);
    }
    
    infos = 11 + levelFileWidth;
    if (int.Parse(levelFields[infos]) > 0) {
      isMajorBoss = int.Parse(levelFields[infos + (levelFileWidth * 8)]) > 0;
      boss2.gameObject.SetActive(true);
      boss2.Init(                      int.Parse(levelFields[infos + (levelFileWidth * 1)]),
                                       int.Parse(levelFields[infos + (levelFileWidth * 2)]),
                                       (LevelBlockType)int.Parse(levelFields[infos + (levelFileWidth * 3)]),
                                       int.Parse(levelFields[infos + (levelFileWidth * 4)]),
                                       int.Parse(levelFields[infos + (levelFileWidth * 5)]),
                                       (LevelBlockType)int.Parse(levelFields[infos + (levelFileWidth * 6)]),
                                       int.Parse(levelFields[infos + (levelFileWidth * 7)]),
                                       isMajorBoss);
      nextBossXOffset++;
    } else {
      boss2.gameObject.SetActive(false);
    }

    infos = 12 + levelFileWidth;
    if (int.Parse(levelFields[infos]) > 0) {
      isMajorBoss = int.Parse(levelFields[infos + (levelFileWidth * 8)]) > 0;
      boss3.gameObject.SetActive(true);
      boss3.Init(                      int.Parse(levelFields[infos + (levelFileWidth * 1)]),
                                       int.Parse(levelFields[infos + (levelFileWidth * 2)]),
                                       (LevelBlockType)int.Parse(levelFields[infos + (levelFileWidth * 3)]),
                                       int.Parse(levelFields[infos + (levelFileWidth * 4)]),
                                       int.Parse(levelFields[infos + (levelFileWidth * 5)]),
                                       (LevelBlockType)int.Parse(levelFields[infos + (levelFileWidth * 6)]),
                                       int.Parse(levelFields[infos + (levelFileWidth * 7)]),
                                       isMajorBoss);
      nextBossXOffset++;
    } else {
      boss3.gameObject.SetActive(false);
    }
    
    // Level settings sit in column 10: moves in row 11, tutorial in 12, infection counter in 13,
    // colours in 14 and star difficulty in 15.
    maxMoves = int.Parse(levelFields[10+(11*levelFileWidth)]);
    PZGardeFenMgr manager = PZGardeFenMgr.SharedInstance;
    manager.StartLevelExperiment();
    // An active GardeFen experiment can override the file's move count.
    if(manager.moves > 0)
    {
      maxMoves = manager.moves;
    }
    tutorialCode = int.Parse(levelFields[10+(12*levelFileWidth)]);
    
    baseInfectionCounter = int.Parse(levelFields[10+(13*levelFileWidth)]);
    colorsEnabled = int.Parse(levelFields[10+(14*levelFileWidth)]);
    starsDifficulty = float.Parse(levelFields[10+(15*levelFileWidth)]);
    // E.g. 20 moves at difficulty 1 gives 1800 points for three stars.
    threeStarsPoints = (int)(maxMoves*90*starsDifficulty);
    
    points = 0;

    if (boss1.gameObject.activeInHierarchy) {
      // nextBossXOffset is the number of active bosses. With all three, the world x values are
      // -1.25, 0 and 1.25 and the UI x values are 338, 455 and 572; with only the first two
      // active, the world x values are -0.625 and 0.625.
      boss1.SetBossPos(new Vector3(-1.25f + 0.625f*(3-nextBossXOffset), 4.75f, -1f));
      boss1.GetComponent<dfTextureSprite>().RelativePosition = new Vector3(338 + 58*(3-nextBossXOffset), 11f);
    }
    if (boss2.gameObject.activeInHierarchy) {
      boss2.SetBossPos(new Vector3(0.625f*(3-nextBossXOffset), 4.75f, -1f));
      boss2.GetComponent<dfTextureSprite>().RelativePosition = new Vector3(455 + 58*(3-nextBossXOffset), 11f);
    }
    
    
    if (boss3.gameObject.activeInHierarchy) {
      boss3.SetBossPos(new Vector3(1.25f, 4.75f, -1f));
      boss3.GetComponent<dfTextureSprite>().RelativePosition = new Vector3(572, 11f);
    }
    
    BuildBlockTypeArray();

    
    UpdateLabels();
  }
  
  public void SpawnInitialPowerUpsAndObstaclesIn(PZBoardController board) {
    // Block codes come from file rows 8 down to 0, and background codes from rows 18 down to 10
    // (DIM*2 - i); codes 0 to 95 spawn and anything else is skipped.
    for (int i = 0; i < PZBoardController.DIM; i++) {
      for (int j = 0; j < PZBoardController.DIM; j++) {
        string blockCell = levelFields[(PZBoardController.DIM-1 - i)*levelFileWidth + j];
        int blockCode = int.Parse(blockCell);
        
        // Spawn Block or bg cell from level
        if (blockCode < 96 && blockCode >= 0) { // 96 is spot swapper
          board.SpawnBlock((LevelBlockType)blockCode, i, j);
        }
        
        string bgCell = levelFields[(PZBoardController.DIM*2 - i)*levelFileWidth + j];
        int bgPowerUp = int.Parse(bgCell);
        if (bgPowerUp < 96 && bgPowerUp >= 0) { // 96 is spot swapper
          board.SpawnBgCell((BgCellType)bgPowerUp, i, j);
        }
      }
    }
  }
  
  // Check if block in a position corresponds to type defined by level
  public bool IsHardcodedBlock(int r, int c, LevelBlockType type) {
    // Uses the same cell layout as ConfigureLevel, so r 0 reads file row DIM-1.
    string blockCell = levelFields[(PZBoardController.DIM-1 - r)*levelFileWidth + c];
    int blockCode = int.Parse(blockCell);
    return blockCode == (int)type;
  }

  
  public void UpdateLabels() {
    
    
    pointsLabel.Text = points.ToString();
    
    levelLabel.Text = Language.Get("Level") +" " + BFPlayer.Instance.currentLevel;
    
    //Instead of chaning the emtion, swap the sprites self. this way we can have partials stars
    int numOfStars = stars();
    // Each star shows its empty sprite up to its threshold and its full one above it; with 2
    // stars, stars 1 and 2 are full and star 3 is empty.
    star1Sprite.gameObject.SetActive(numOfStars <= 0);
    star1fullSprite.gameObject.SetActive(numOfStars > 0);
    
    star2Sprite.gameObject.SetActive(numOfStars <= 1);
    star2fullSprite.gameObject.SetActive(numOfStars > 1);
    
    star3Sprite.gameObject.SetActive(numOfStars <= 2);
    star3fullSprite.gameObject.SetActive(numOfStars > 2);
    
    // moreMovesOpened, cleared in ConfigureLevel, limits the panel tween to one play per level
    // load, while the label pulse runs whenever moves are at 5 or fewer.
    if (maxMoves <= 5 && !LevelCleared()) {
      if(moreMovesEnter && !moreMovesOpened) 
      {
        moreMovesOpened = true;
        moreMovesEnter.Play();
        
      }
      StartMovesAnim();
    } else {
      StopMovesAnim();
    }
    movesLabel.Text = maxMoves.ToString();
  }
  
  private void StartMovesAnim() {
    dfTweenVector2 vecTween = movesLabel.GetComponent<dfTweenVector2>();
    
    // Start and end are captured only while the tween is idle, so repeated calls don't compound
    // the 1.5x growth.
    if (!vecTween.IsPlaying) {
      vecTween.StartValue = movesLabel.Size;
      vecTween.EndValue = movesLabel.Size*1.5f;
      vecTween.Play();
    }
  }
  
  private void StopMovesAnim() {
    dfTweenVector2 vecTween = movesLabel.GetComponent<dfTweenVector2>();
    vecTween.Stop();
    // Restores the size captured by the last StartMovesAnim.
    movesLabel.Size = vecTween.StartValue;
  }

  // isPositionEnabled
  public bool PositionEnabledAt(int r, int c) {
    // Out-of-range coordinates count as disabled.
    if (r >= 0 && r < PZBoardController.DIM && c >= 0 && c < PZBoardController.DIM) {
      return positionEnabled[c, r];
    } else {
      return false;
    }
  }

  /// <summary>
  /// Bosses act one after another: each boss's turn, including its attack wait, finishes before the
  /// next starts, and the labels update last.
  /// </summary>
  public IEnumerator UpdateWithBoard(PZBoardController board) {
    if (boss1 != null) {
      yield return StartCoroutine(boss1.UpdateWithBoard(board));
    }
    if (boss2 != null) {
      yield return StartCoroutine(boss2.UpdateWithBoard(board));
    }
    if (boss3 != null) {
      yield return StartCoroutine(boss3.UpdateWithBoard(board));
    }
    UpdateLabels();
  }
  
  // Cleared
	public GameObject Cleared(LevelBlockType type, int r, int c, int comboCounter) {
    // The counter is incremented before scoring, so comboCounter 0 gives 10 points and 2 gives 30.
    comboCounter++;
    GameObject boss = null;
	  // Every slot is offered the block; if several take it, the returned object is the last one,
	  // so boss3 wins over boss1.
	  if (boss1 != null && boss1.Cleared(type)) {
	    boss = boss1.boss;
	  }
	  if (boss2 != null && boss2.Cleared(type)) {
	    boss = boss2.boss;
	  }
	  if (boss3 != null && boss3.Cleared(type)) {
	    boss = boss3.boss;
	  }

    points += 10 * comboCounter;
    comboPoints += 10 * comboCounter;
    acumC += c;
    acumR += r;
    count++;
    UpdateLabels();
    return boss;
  }
  
  // FinishedCleared
  public void FinishedCleared(LevelBlockType type) {
    // Only active bosses react.
    if (boss1 != null && boss1.gameObject.activeInHierarchy) {
      boss1.FinishedCleared(type);
    }
    if (boss2 != null && boss2.gameObject.activeInHierarchy) {
      boss2.FinishedCleared(type);
    }
    if (boss3 != null && boss3.gameObject.activeInHierarchy) {
      boss3.FinishedCleared(type);
    }
  }
  
  public bool LevelCleared() {
    // An inactive boss counts as dead through PZBoss.Dead, so an empty slot doesn't stop
    // completion.
    return (boss1 == null || boss1.Dead()) && (boss2 == null || boss2.Dead()) && (boss3 == null || boss3.Dead());
  }
  
  public void DidCombo(int comboCounter) {
    if (boss1 != null && !boss1.Dead()) {
      boss1.DidCombo(comboCounter);
    }
    if (boss2 != null && !boss2.Dead()) {
      boss2.DidCombo(comboCounter);
    }
    if (boss3 != null && !boss3.Dead()) {
      boss3.DidCombo(comboCounter);
    }
  }
  /// <summary>
  /// Forwards the combo to each living boss in slot order, like DidCombo.
  /// </summary>
  public void DidComboDontAnim(int comboCounter) {
    if (boss1 != null && !boss1.Dead()) {
      boss1.DidCombo(comboCounter);
    }
    if (boss2 != null && !boss2.Dead()) {
      boss2.DidCombo(comboCounter);
    }
    if (boss3 != null && !boss3.Dead()) {
      boss3.DidCombo(comboCounter);
    }
  }
  public int stars() {
    // threeStarsPoints is fixed at Reset and two stars need two thirds of it; one star uses
    // maxMoves*25, with maxMoves read at call time.
    if(points >= threeStarsPoints) {
      return 3;
    } else if(points >= (threeStarsPoints*2/3)) {
      return 2;
    } else if(points >= maxMoves*25) {
      return 1;
    } else {
      return 0;
    }
  }
  
  public void showComboPoints(PZBoardController board) {
    if (comboPoints > 0) {
      // comboPoints only grows in Cleared, which also increments count, so count is at least 1
      // here; the float sums give the mean cleared cell.
      comboPointsLabel.Show(comboPoints.ToString(), board.PositionForFloat(acumR / count, acumC / count));
      comboPoints = 0;
      acumC = 0;
      acumR = 0;
      count = 0;
    }
    
  }
  
  
  ArrayList blockTypeArray;
  int blockTypeIdx = 0;
  
  void BuildBlockTypeArray() {
    // Two entries per enabled colour 0..colorsEnabled-1, e.g. 6 colours gives 12 entries.
    blockTypeArray = new ArrayList(colorsEnabled * 2);
    for (int i=0; i<colorsEnabled; i++) {
      blockTypeArray.Add(i);
      blockTypeArray.Add(i);
    }
    ShuffleBlockTypeArray();
  }
  
  void ShuffleBlockTypeArray() {
    for (int i=0; i<colorsEnabled * 2; i++) {
      object aux = blockTypeArray[i];
      // Each position swaps with any index in the whole list.
      int j = UnityEngine.Random.Range(0, colorsEnabled * 2);
      blockTypeArray[i] = blockTypeArray[j];
      blockTypeArray[j] = aux;
    }
  }
  
  public LevelBlockType ShufledBlockType() {
    // The index advances before reading and wraps to 0 with a fresh shuffle at the end;
    // BuildBlockTypeArray does not reset blockTypeIdx.
    blockTypeIdx++;
    if (blockTypeIdx >= colorsEnabled * 2) {
      blockTypeIdx = 0;
      ShuffleBlockTypeArray();
    }
    return (LevelBlockType)((int)blockTypeArray[blockTypeIdx]);
  }
  public bool Boss1Enabled() {
    // Reads the row-1 enable flag straight from the file, whether or not the boss object is
    // active.
    return int.Parse(levelFields[10+(levelFileWidth*1)]) > 0;
  }
  public bool Boss2Enabled() {
    return int.Parse(levelFields[11+(levelFileWidth*1)]) > 0;
  }
  public bool Boss3Enabled() {
    return int.Parse(levelFields[12+(levelFileWidth*1)]) > 0;
  }
  
  public bool IsMajor() {
    // Checks the flag on each assigned boss without checking whether it is active.
    return (boss1 != null && boss1.isMajorBoss) || 
           (boss2 != null && boss2.isMajorBoss) ||
           (boss3 != null && boss3.isMajorBoss);
  }
}
