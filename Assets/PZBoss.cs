/*
 * Controls one board enemy: it loads an animated sprite prefab, counts how many blocks of its
 * required colour the player clears, and every few turns infects random board cells. PZLevel calls
 * Init and then UpdateWithBoard once per turn. Clears arrive in two steps: Cleared counts a block
 * at match time, and FinishedCleared plays the hit or death reaction afterwards. Turn state lives
 * in initialTurnsToInfect, idleTurns and stunTurns. Both the turn logic and
 * AnimationCompletedDelegate read that state to choose the next looping animation. The boss counts
 * as dead once its object is inactive or once totalCleared reaches requiredNumber.
 */
using UnityEngine;
using System.Collections;

public class PZBoss : MonoBehaviour 
{
  public Sprite[] tileSprites;
  
  public GameObject boss;
  
  /// <summary>
  /// Movie clip taken from the PZGafContainer on boss; it is valid only after BuildBossSprite has
  /// run.
  /// </summary>
  GAFMovieClip bossSprite;
  
  string pathHD = "GafAnims/";
  string pathSD = "GafAnimsSD/";
  
  public dfTextureSprite hitSprite;
  public dfLabel hitCounter;
  
  public int      turnsToInfect;
  /// <summary>
  /// Countdown before the first attack; while it is above zero the idle counter is not used.
  /// </summary>
  public int      initialTurnsToInfect;

  public LevelBlockType infectionType;
  public int infectionAmmount;
  
  public int comboRequiredToStun;
  
  public LevelBlockType requiredColor;
  public int requiredNumber;
  
  public bool isMajorBoss;
  
  public int totalCleared;
  public int idleTurns;
  public int stunTurns;
  
  /// <summary>
  /// Set by the first PlayCharge, PlayStunned or PlayWeakened, so a repeat call picks the loop
  /// sequence instead of the start one; PlayIdle, PlayChargeEnd, PlayHit and PlayDead clear it.
  /// </summary>
  bool playedIntro = false;
  bool playingHit = false;
  bool playingDeath = false;
  
  public void Init(int _turnsToInfect, int _initialTurnsToInfect, LevelBlockType _infectionType, int _infectionAmmount, int _comboRequiredToStun, LevelBlockType _requiredColor, int _requiredNumber, bool _isMajorBoss) {
    turnsToInfect = _turnsToInfect;
    initialTurnsToInfect = _initialTurnsToInfect;
    infectionType = _infectionType;
    infectionAmmount = _infectionAmmount;
    comboRequiredToStun = _comboRequiredToStun;
    requiredColor = _requiredColor;
    requiredNumber = _requiredNumber;
    isMajorBoss = _isMajorBoss;
    
    // Must run before the subscription below, because bossSprite comes from the newly instantiated
    // boss.
    BuildBossSprite();
    
    bossSprite.on_stop_play += AnimationCompletedDelegate;
    
    // Enum values 10 and 30 are remapped to tile sprites 6 and 7; every other value is used
    // directly as the index into tileSprites.
    int spriteIdx = (int)requiredColor;
    if (spriteIdx == 10) {
      spriteIdx = 6;
    } else if (spriteIdx == 30) {
      spriteIdx = 7;
    }
    
    totalCleared = 0;
    idleTurns = 0;
    stunTurns = 0;
    
    playedIntro = false;
    playingHit = false;
    playingDeath = false;
    
    hitSprite.Texture = tileSprites[spriteIdx].texture;
    
    UpdateLabel();
  }
  
  /// <summary>
  /// Destroys the instantiated boss object, so a later Init must rebuild it through
  /// BuildBossSprite.
  /// </summary>
  void OnDisable() {
    StopAllCoroutines();
    if (boss != null) {
      Destroy(boss);
      boss = null;
    }
  }
    
  private void UpdateLabel() {
    // Shows the remaining count, e.g. requiredNumber 20 with 13 cleared shows 7, and 0 once dead,
    // which also covers an inactive boss.
    if (Dead()) {
      hitCounter.Text = "0";
    } else {
      hitCounter.Text = (requiredNumber - totalCleared).ToString();
    }
  }
  
  /// <summary>
  /// Returns true only when a living boss takes this block; a dead boss still counts matching types
  /// but returns false, so totalCleared can exceed requiredNumber.
  /// </summary>
  public bool Cleared(LevelBlockType type) {
    if (Dead()) {
      if (requiredColor == type) {
        totalCleared++;
      }
      return false;
    }
    
    if (requiredColor == type && requiredNumber > totalCleared) {
      totalCleared++;
      return true;
    } else {
      return false;
    }
  }
  
  public void FinishedCleared(LevelBlockType type) {    
    if (requiredColor == type) {
      if(Dead()) { 
        PlayDead(); 
      } else {
        PlayHit();
      }
      UpdateLabel();
    }
  }
   

  
  
  public IEnumerator UpdateWithBoard(PZBoardController board) {
    if (Dead()) {
      yield break;
    }

    // Starting from 3, the first two updates are skipped and the third, where stunTurns reaches 0,
    // goes on to the normal turn logic.
    if (stunTurns > 0) {
      stunTurns--;
      if (stunTurns > 0) {
        //Still stunt
        yield break;
      }
    }
    
    // Example with 3: the first update leaves 2, the second leaves 1 and starts the charge, and
    // the third reaches 0 and attacks; after that the idle counter takes over.
    if (initialTurnsToInfect > 0) {
      initialTurnsToInfect--;
      if (initialTurnsToInfect == 0) {
        yield return StartCoroutine(Attack(board));
      }
      if (initialTurnsToInfect == 1) {
        //Play Charge
        PlayCharge();
        PlayChargeSfx();
      }
      yield break;
    }

    idleTurns++;
    
    // With turnsToInfect 3, idle turns 1 and 2 pass, turn 2 also starts the charge, and turn 3
    // attacks and resets to 0; with turnsToInfect 1 the reset makes the charge check below match
    // right after the attack.
    if (idleTurns >= turnsToInfect) {
      yield return StartCoroutine(Attack(board));
      idleTurns = 0;
    }
    if (idleTurns == turnsToInfect - 1) {
      //Play Charge
      PlayCharge();
      PlayChargeSfx();
    }
  }

  
  IEnumerator Attack(PZBoardController board) {
    int r = 0;
    int c = 0;
    
    //Play ChargeEnd
    PlayChargeEnd();
    
    if (isMajorBoss) {
      PZBoardController.Instance().bossAttackAudio.Play();
    } else {
      PZBoardController.Instance().PlayMinionAttack();
    }
      
    // Each infection draws random cells (Random.Range excludes DIM) until it finds a movable,
    // uninfected block no higher than Purple; after 50 rerolls it gives up on that infection.
    for (int i=0; i<infectionAmmount; i++) {
      c = Random.Range(0, PZBoardController.DIM);
      r = Random.Range(0, PZBoardController.DIM);
      int retries = 50;
      PZLevelBlockController b = board.LevelBlockControllerAt(r, c);
      while ((b == null || b.Type > LevelBlockType.Purple || !b.Movable || board.isBlockInfected(b)) && retries > 0) {
        retries--;
        
        c = Random.Range(0, PZBoardController.DIM);
        r = Random.Range(0, PZBoardController.DIM);
        b = board.LevelBlockControllerAt(r, c);
      }

      if (b != null && b.Type <= LevelBlockType.Purple && b.Movable && !board.isBlockInfected(b)) {
        // Started without waiting, so infections land after their own glow delays while this
        // coroutine only waits the fixed 0.45 seconds.
        StartCoroutine(AttackAt(board, r, c));
      }
      
    }
    
    yield return new WaitForSeconds(0.45f);
  }
  
  
IEnumerator AttackAt(PZBoardController board, int r, int c) {
  // The glow travel time returned by PlayGlowMove is the delay, so the infected block appears when
  // the glow arrives.
  yield return new WaitForSeconds(board.PlayGlowMove(boss.transform.position, board.PositionFor(r, c), PZLevelBlockController.ParticleBlockColor(requiredColor)));
    
    PZLevelBlockController block = board.SpawnBlock(infectionType, r, c);
    
    if(block) {
      // Only these types are cast to PZLevelBlockInfected to receive the boss colour and a
      // refreshed counter.
      if (infectionType == LevelBlockType.special_infect_immovable
          || infectionType == LevelBlockType.special_infect_tough  
          || infectionType == LevelBlockType.special_infect_tough_1Hit  
          || infectionType == LevelBlockType.special_infect_tough_2Hit   
          || infectionType == LevelBlockType.special_infect_crystal)
      { 
       
        PZLevelBlockInfected ib = (PZLevelBlockInfected)block;
        ib.infectionColor = bossColor();
        ib.UpdateCounter();
        
      } 
    }
  } 
  
  public bool Dead() {
    // A requiredNumber of 0 or below makes the boss dead from the start.
    return !gameObject.activeInHierarchy || !(totalCleared < requiredNumber);
  }
   
  public void DidCombo(int comboCounter) {
    if (Dead()) {
      return;
    }
    if (comboCounter >= comboRequiredToStun) {
      if (isMajorBoss) {
        PZBoardController.Instance().bossStunnedAudio.Play();
      } else {
        PZBoardController.Instance().minionStunnedAudio.Play();
      }
      
      // Sets rather than adds, so another big combo while stunned restarts the count at 3.
      stunTurns = 3;

      //Play Stunned anim
      PlayStunned();
    }
  }

  public void PlayIdle() {
    playedIntro = false;
    bossSprite.setAnimationWrapMode(GAFWrapMode.Loop);
    bossSprite.setSequence("idleloop", true);
  }
  public void PlayChargeEnd() {
    playedIntro = false;
    bossSprite.setAnimationWrapMode(GAFWrapMode.Loop);
    bossSprite.setSequence("chargeend", true);
  }
  public void PlayCharge() {
    bossSprite.setAnimationWrapMode(GAFWrapMode.Loop);
    if (playedIntro) {
      bossSprite.setSequence("chargeloop", true);
    } else {
      playedIntro = true;
      bossSprite.setSequence("chargestart", true);
    }
  }
  
  void PlayChargeSfx() {
    if (isMajorBoss) {
      PZBoardController.Instance().bossChargeAudio.Play();
    } else {
      PZBoardController.Instance().minionChargeAudio.Play();
    }
  }
  
  public void PlayStunned() {
    bossSprite.setAnimationWrapMode(GAFWrapMode.Loop);
    if (playedIntro) {
      bossSprite.setSequence("stunnedloop", true);
    } else {
      playedIntro = true;
      bossSprite.setSequence("stunnedstart", true);
    }
  }
  public void PlayHit() {
    // playingHit blocks overlapping hit reactions for 0.5 seconds, until WaitAndFinishHit clears
    // it.
    if (!playingHit) {
      playingHit = true;
      playedIntro = false;
      // Both shake offsets are taken from the position at call time; the last move returns to
      // finalPosition from SetBossPos.
      boss.GetComponent<BFMoveAnimator>().AnimatedMoveTo(new Vector2(boss.transform.position.x + 0.1f, boss.transform.position.y));
      boss.GetComponent<BFMoveAnimator>().AnimatedMoveTo(new Vector2(boss.transform.position.x - 0.1f, boss.transform.position.y));
      boss.GetComponent<BFMoveAnimator>().AnimatedMoveTo(finalPosition);
      // Called directly so the boss switches to the loop that matches its current state after the
      // hit.
      AnimationCompletedDelegate(null);
      StartCoroutine(WaitAndFinishHit());
    }
  }
  private IEnumerator WaitAndFinishHit() {
    yield return new WaitForSeconds(0.5f);
    playingHit = false;
  }
  public void PlayWeakened() {
    bossSprite.setAnimationWrapMode(GAFWrapMode.Loop);
    if (playedIntro) {
      bossSprite.setSequence("weakenedloop", true);
    } else {
      playedIntro = true;
      bossSprite.setSequence("weakenedstart", true);
    }
  }
  public void PlayDead() {
    if (playingDeath) return;
    
    playingDeath = true;

    if (isMajorBoss) {
      PZBoardController.Instance().bossDeathAudio.Play();
    } else {
      PZBoardController.Instance().minionDeathAudio.Play();
    }
    
    playedIntro = false;
    bossSprite.setSequence("dead", true);
    bossSprite.setAnimationWrapMode(GAFWrapMode.Once);
    bossSprite.play();
    StartCoroutine(AnimateScaleDown());
  }
  
  protected IEnumerator AnimateScaleDown() {
    yield return new WaitForSeconds(2.0f);
    BFScaleAnimator scaleComp = boss.GetComponent<BFScaleAnimator>();
    if (scaleComp) {
      // Scales towards 1% of this component's transform scale, not the boss object's own scale.
      scaleComp.AnimatedScaleEasyInTo(this.transform.localScale*0.01f);
    }
  }
  
  /// <summary>
  /// Priority: stunned first, then charge if the next update will attack, then weakened at 75%
  /// cleared (requiredNumber 20 needs totalCleared 15, since 15*4 &gt;= 20*3), then idle.
  /// </summary>
  private void AnimationCompletedDelegate(GAFMovieClip sender) {
    
    if (!Dead()) {
      if (stunTurns > 0) {
        PlayStunned();
      } else if (initialTurnsToInfect == 1 || idleTurns == (turnsToInfect - 1)) {
        PlayCharge();
      } else if (totalCleared * 4 >= requiredNumber * 3) {
        PlayWeakened();
      } else {
        PlayIdle();
      }
    }
  }
  
  void BuildBossSprite() {
    string containerPath = BFScenesManager.isHDDevice() ? pathHD : pathSD;

    if (boss != null) {
      // Replaces any boss object left from a previous Init.
      Destroy(boss);
    }
    if (isMajorBoss) {
      // Enum values below 9 get a 1-based suffix (value 0 loads suffix 1), while 9 and above keep
      // their value.
      int colorIdx = (int)requiredColor;
      if (colorIdx < 9) {
        colorIdx++;
      }
      boss = (GameObject)Instantiate(Resources.Load(containerPath + "GafContainerY_" + colorIdx));
    } else {
      int colorIdx = (int)requiredColor;
      if (colorIdx < 9) {
        colorIdx++;
      }
      boss = (GameObject)Instantiate(Resources.Load(containerPath + "GafContainerM_" + colorIdx));
    }
    bossSprite = boss.GetComponent<PZGafContainer>().gafMovie;
  }
  
  public void SetBossPos(Vector3 pos) {
    boss.transform.position = pos;
    finalPosition = pos;
  }
  
  /// <summary>
  /// Rest position that PlayHit returns the sprite to.
  /// </summary>
  Vector2 finalPosition;
  
  Color bossColor() {
    return PZLevelBlockController.BlockColor(requiredColor);
  }
  
}
