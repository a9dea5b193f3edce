/*
 * A map button for one level whose lock state, star display and background sprite come from the
 * player data in BFPlayer.Instance. The level number is taken from the GameObject name unless it
 * is set, and every stars, lock and unlock query goes to the player by that number. While enabled,
 * the node listens for player changes. On each change it unlocks the nodes listed in
 * LevelsUnlockedWhenCompleted once this level has stars, then refreshes its label and star sprite.
 * CheckVisibility hides nodes scrolled far off screen, using the offset saved by
 * StoreRelativePosition.
 */
using UnityEngine;

[System.Serializable]
public class BFLevelNode : dfButton {
  private float posY;
  
  public void CheckVisibility(float parentY) {
    // Visible while the node's absolute y lies within 150 units beyond either screen edge: on a
    // 1280-high screen, parentY -200 and posY 100 give -100 and the node shows, while -200 and
    // -100 give -300 and it hides.
    if ((parentY + posY < -150f) || (parentY + posY > 150f + BFScenesManager.SharedInstance.guiManager.GetScreenSize().y)) {
      IsVisible = false;
    } else {
      IsVisible = true;
    }
  }
  
  public void StoreRelativePosition() {
    posY = RelativePosition.y;
  }
  
  private int _level;
  /// <summary>
  /// A value of 0 means not yet known, so the getter parses the GameObject name: a node named "12"
  /// becomes level 12, and a non-numeric name leaves 0 and is parsed again on each read.
  /// </summary>
  public int Level {
    get {
      if (_level == 0) {
        string name = transform.name;
        int nameNumber = 0;
        if (int.TryParse(name, out nameNumber)) {
          _level = nameNumber;
        }
      }
      return _level;
    }
    set {
      if (value != _level) {
        _level = value;
      }
    }
  }
  
  public GameObject[] LevelsUnlockedWhenCompleted;
  
  [SerializeField]
  private string _lockedSprite;
  public string LockedSprite {
    get { return _lockedSprite; }
    set {
      if (value != _lockedSprite) {
        _lockedSprite = value;
      }
    }
  }
  
  public dfLabel LevelLabel;
  public dfSprite StarsSprite;
  public bool temporalLock;
  
  public override void OnEnable ()
  {
    base.OnEnable ();
    // Subscribed here and removed in OnDisable, so only enabled nodes react to player changes.
    BFPlayer.Instance.onPlayerChanged += onPlayerChanged;
    Changed ();
  }

  public override void OnDisable ()
  {
    BFPlayer.Instance.onPlayerChanged -= onPlayerChanged;
    base.OnDisable ();
  }
  
  private void CheckFollowingNodes() {
    // Unlocks each listed successor once this level has at least one star.
    if (LevelsUnlockedWhenCompleted != null && Stars > 0) {
      foreach (GameObject nextLevel in LevelsUnlockedWhenCompleted)
      {
        BFLevelNode node = nextLevel.GetComponent<BFLevelNode>();
        node.IsLocked = false;
      }
    }
  }
  private void onPlayerChanged() {
    CheckFollowingNodes();
    Changed();
  }
  
  private void Changed() {
    LevelLabel.Text = this.name;
    // The sprite name embeds the star count, so 2 stars selects "star_node_2".
    StarsSprite.SpriteName = "star_node_" + Stars.ToString();
  }
  
  public string LevelString {
    get {
      return Language.Get("LevelStartLabelTitle") + " " + Level;
    }
  }
  
  public int Stars {
    get {
      return BFPlayer.Instance.starsForLevel(Level);
    }
  }
  
  public bool IsLocked {
    get
    {
      // Locked when the player has not unlocked the level or when temporalLock is set.
      return (!BFPlayer.Instance.hasUnlockedLevel(Level)) || temporalLock;
    }
    set {
      // Any assignment, whatever its value, unlocks the level in player data if needed;
      // temporalLock is left as it is.
      if (!BFPlayer.Instance.hasUnlockedLevel(Level)) {
        BFPlayer.Instance.unlockLevel(Level);
      }
    }
  }
  
  public bool IsShowingEmptyStars {
    get {
      return !IsLocked;
    }
  }

  public bool IsStar1Visible {
    get {
      return (Stars > 0);
    }
  }
  public bool IsStar2Visible {
    get {
      return (Stars > 1);
    }
  }
  public bool IsStar3Visible {
    get {
      return (Stars > 2);
    }
  }
  
  public bool IsCompleted() {
    return Stars != 0;
  }

  public void OpenLevelStart() {
    if (BFPlayer.Instance.hasUnlockedLevel(Level)) {
      BFScenesManager.SharedInstance.OpenLevelStartForLevelNode(this);
    }
  }
  
  /// <summary>
  /// Locked nodes show LockedSprite and fall back to BackgroundSprite when the atlas lacks it;
  /// unlocked nodes pick the sprite for the current button state and fall back to the background
  /// sprite.
  /// </summary>
  protected internal override dfAtlas.ItemInfo getBackgroundSprite() { // a more robust alternative to dfButton.getBackgroundSprite()
    if (Atlas == null) {
      return null;
    }
    if (IsLocked) {
      dfAtlas.ItemInfo lockedSprite = atlas[LockedSprite];
      if (lockedSprite != null) {
        return lockedSprite;
      } else {
        return atlas[BackgroundSprite];
      }
    } else {
      dfAtlas.ItemInfo item = null;
      switch (state)
      {
        case dfButton.ButtonState.Default:
          item = atlas[backgroundSprite];
          break;
        case dfButton.ButtonState.Focus:
          item = atlas[focusSprite];
          break;
        case dfButton.ButtonState.Hover:
          item = atlas[hoverSprite];
          break;
        case dfButton.ButtonState.Pressed:
          item = atlas[pressedSprite];
          break;
        case dfButton.ButtonState.Disabled:
          item = atlas[disabledSprite];
          break;
      }
      if (item == null)
      {
        item = atlas[backgroundSprite];
      }
      return item;
    }
  }
}
