/*
 * Runs the app's UI as a stack of dfControl panels inside one persistent manager. Start registers
 * the ManagedControls, hides all but the start panel and pushes it. LoadControl disables the
 * current top and pushes the next panel, and PopControl deactivates a panel and re-enables the one
 * beneath. A shared topZOrder counter draws the newest panel highest, and popups get the Overlay
 * just under them. BFManagedControl shifts each panel's tweens by getDX and getDY so a 720x1280
 * layout stays centered. The gameplay coroutines switch between map and board over several frames
 * behind LoadingPopup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Per-panel settings the manager reads: Name for lookups, StartsVisible at startup, IsPopup for
/// the overlay and IsFullWidth for stretching.
/// </summary>
public class BFManagedControl:MonoBehaviour {
  public string Name;
  public bool StartsVisible;
  public bool IsPopup;
  public bool IsFullWidth;
  
  public dfTweenVector3 introTween;
  public dfTweenVector3 closeTween;
  
  public void Awake()
  {
    BFScenesManager s = BFScenesManager.SharedInstance;
    
    if (introTween != null) {
      // Offsets the authored positions by the centering shift; on a 1080-wide screen getDX is 180,
      // so a tween from x 0 starts at x 180.
      introTween.StartValue = new Vector3(introTween.StartValue.x + s.getDX(),introTween.StartValue.y + s.getDY(),introTween.StartValue.z);
      introTween.EndValue = new Vector3(introTween.EndValue.x + s.getDX(),introTween.EndValue.y + s.getDY(),introTween.EndValue.z);
    }
    if (closeTween != null) {
      closeTween.StartValue = new Vector3(closeTween.StartValue.x + s.getDX(),closeTween.StartValue.y + s.getDY(),closeTween.StartValue.z);
      closeTween.EndValue = new Vector3(closeTween.EndValue.x + s.getDX(),closeTween.EndValue.y + s.getDY(),closeTween.EndValue.z);
    }
  }
  
  public void OnEnable()
  {
    if (introTween != null) introTween.Play();
  }
  
  
  public void ClosePanel()
  {
    // Without a close tween the panel is popped immediately.
    if(closeTween != null) closeTween.Play();
    else CloseTweenEnded();
    
  }
  
  public void CloseTweenEnded()
  {
    BFScenesManager.SharedInstance.PopControl(gameObject.GetComponent<dfPanel>());
  }
}

public class BFScenesManager : MonoBehaviour {
	/// <summary>
	/// Unity creates the component itself; this constructor sets up the stacks, and the scene stack
	/// starts at MainMapScene.
	/// </summary>
	private BFScenesManager ()
	{
		ScenesStack = new List<string> ();
		ScenesStack.Add ("MainMapScene");
		ControlsStack = new List<dfControl> ();
		myControls = new ArrayList();
  }
	
	void Awake ()
	{
		// The first manager is kept across scene loads; any later one destroys this component, not
		// its GameObject.
		if (_SharedInstance == null || _SharedInstance == this) {
			_SharedInstance = this;
			DontDestroyOnLoad (gameObject);
		} else
		{
				Destroy (this);
		}
	}
	
	void Start ()
	{
    // Limit the frame rate in order to prevent GAF to overload CPU and GPU
    Application.targetFrameRate = 60;
    // Kept far above the ZOrder values handed out through topZOrder, so the loading popup covers
    // the panels.
    LoadingPopup.ZOrder = 9999;
    
    dfControl initialControl = null;
    foreach (dfControl item in ManagedControls) {
      BFManagedControl control = item.GetComponent<BFManagedControl>();
      myControls.Add(item);
      
      // When several panels start visible, the last one in the array becomes the initial control;
      // the others stay active but are not pushed.
      if (control.StartsVisible) {
        initialControl = item;
      } else {
        SetControlActive(item, false);
      }
      // topZOrder starts at the highest ZOrder among the managed controls, so pushed panels go
      // above all of them.
      topZOrder = (topZOrder < item.ZOrder) ? item.ZOrder : topZOrder;
    }
    PushControl(initialControl);
    // The loading popup stays up for half a second after startup.
    Invoke("CloseLoading", 0.5f);
	}
	
	#region Scene Logic
	
  #region private attributes
	private static object _Lock = new object ();
	private static BFScenesManager _SharedInstance = null;
	#endregion
  
  #region static variables
	public static BFScenesManager SharedInstance {
		get {
			if (_SharedInstance == null) {
				// Double-checked lock: the FindObjectOfType search runs inside the lock and is
				// skipped once an instance is cached.
				lock (_Lock) {
					if (_SharedInstance == null) {
						_SharedInstance = (BFScenesManager)FindObjectOfType(typeof(BFScenesManager));
					}
				}
			}
			return _SharedInstance;
		}
	}
  #endregion
	#endregion
	
	#region Gameplay Logic
	public bool isGameplayOn {get; set;}
	#endregion
	
	#region Efficient view handling
	public dfGUIManager guiManager;
  public dfControl[] ManagedControls;
  public dfControl MessagePopup;
  public dfControl ConfirmationPopup;
  public dfControl Overlay;
  public dfControl BaseControl;
  public GameObject GameplayBoard;
  public dfControl LoadingPopup;
  
  private void SetControlActive(dfControl control, bool active) {
    control.gameObject.SetActive(active);
  }

  private void PlaceOverlayForControl(dfControl control) {
    BFManagedControl managed = control.GetComponent<BFManagedControl>();
    // Only popups get the overlay; it takes the current top value and the popup the next one, so a
    // top of 5 puts the overlay at 5 and the popup at 6.
    if (managed.IsPopup) {
      if (!Overlay.gameObject.activeSelf) {
        SetControlActive(Overlay, true);
      }
      Overlay.ZOrder = topZOrder;
      topZOrder++;
      control.ZOrder = topZOrder;
    }
  }
  
  
  private int topZOrder {get; set;}
  
  private void PushControl(dfControl control)
  {
    // Push trace: with topZOrder 4 the control gets 5, and if it is a popup,
    // PlaceOverlayForControl then moves the overlay to 5 and the control to 6.
    ControlsStack.Add(control);
    if (!control.gameObject.activeSelf) {
      SetControlActive(control, true);
    }
    topZOrder++;
    control.ZOrder = topZOrder;
    
    BFManagedControl manager = control.GetComponent<BFManagedControl>();
    if (manager.IsFullWidth) {
        Vector2 originalSize = control.Size;
        float newWidth = guiManager.GetScreenSize().x;
        control.Width = newWidth;
        // Keeps the aspect ratio: a 720x400 control on a 1080-wide screen becomes 1080x600.
        control.Height = (newWidth / originalSize.x) * originalSize.y;
    }
    
    PlaceOverlayForControl(control);
  }
  
  private void PushControlWithName(string name) {
    PushControl(ControlWithName(name));
  }
  
  
  private dfControl ControlWithName(string name)
  {
    // Searches every registered control, not just the loaded stack, and returns null when no Name
    // matches.
    foreach (dfControl item in myControls) {
      BFManagedControl control = item.GetComponent<BFManagedControl>();
      if (control.Name.Equals(name)) {
        return item;
      }
    }
    return null;
  }
  #endregion
	
	#region Scene manager variables
	private ArrayList myControls {get; set;}
	private List<string> ScenesStack {get; set;}
	private List<dfControl> ControlsStack {get; set;}
	#endregion
	

	#region Scene manager logic
  
	private void LoadScene(string scene)
	{
		// Scenes form a stack of names; CloseCurrentScene removes the top name and reloads the one
		// beneath.
		ScenesStack.Add (scene);
		//Load the scene
		Application.LoadLevel (scene);
  }
	
	private void CloseCurrentScene ()
	{
		Debug.Log("Closing Scene");
		//Remove the scene from the scene stack
		ScenesStack.RemoveAt (ScenesStack.Count - 1);
		//Load the scene
		Application.LoadLevel (ScenesStack[ScenesStack.Count - 1]);
	}
	#endregion
	
	
	#region Control manager logic

	private void EnableTopControl ()
	{
    // Re-applies the overlay, so a popup that returns to the top also gets the overlay back under
    // it.
    dfControl topControl = ControlsStack[ControlsStack.Count - 1];
    topControl.Enable ();
    
    PlaceOverlayForControl(topControl);
	}
	
	private void DisableTopControl ()
	{
		dfControl topControl = ControlsStack[ControlsStack.Count - 1];
		// Disable keeps the GameObject active, unlike PopControl, which deactivates it.
		topControl.Disable ();
	}
	
	private void LoadControl(dfControl control) {
    // The current top is disabled before the new control is pushed, so the panel underneath stays
    // disabled while the new one is on top.
    DisableTopControl();
    PushControl(control);
  }
  
  private void LoadControl(string controlName) {
    LoadControl(ControlWithName(controlName));
  }
	
	private bool hasLoadedControl (dfControl control)
	{
		return ControlsStack.Contains (control);
	}
	#endregion

	#region Other Common Functions
	private const int HD_RESOLUTION = 800;
	public static bool isHDDevice ()
	{
		// Devices whose current resolution is at least 800 pixels wide count as HD.
		return Screen.currentResolution.width >= HD_RESOLUTION;
	}
	
  // Returns a dfControl by name
	public dfControl GetControl(string controlName) {
	  dfControl control = null;
	  // Searches only controls on the stack; when names repeat, the one nearest the top wins.
	  foreach (dfControl item in ControlsStack) {
      if (item.GetComponent<BFManagedControl>().Name.Equals(controlName)) {
        control = item;
      }
    }
    return control;
	}
	
  // Remove a control
	public void PopControl(string controlName) {
	  dfControl control = null;
	  foreach (dfControl item in ControlsStack) {
      if (item.GetComponent<BFManagedControl>().Name.Equals(controlName)) {
        control = item;
      }
    }
    // Unity's bool conversion skips the pop when no loaded control has that name.
    if (control) {
      PopControl(control);
    }
  }
  
  // Remove a control
  public void PopControl(dfControl control) {
    SetControlActive(control, false);
    // The counter drops only when the removed control held the top value; popping a lower panel
    // leaves it unchanged.
    if (control.ZOrder == topZOrder) {
      topZOrder--;
    }
    
    ControlsStack.Remove(control);
    
    if (ControlsStack.Count >= 1) {
      dfControl toEnable = ControlsStack[ControlsStack.Count - 1];
      BFManagedControl manager = toEnable.GetComponent<BFManagedControl>();
      // The overlay is hidden when the panel now on top is not a popup; EnableTopControl places it
      // again for a popup.
      if (!manager.IsPopup) {
        SetControlActive(Overlay, false);
      }
      EnableTopControl();
    }
  }
  
  public void OpenFBMessage() {
    LoadControl("FBMessage");
  }
  
	public void OpenPause() {
		LoadControl("Pause");
	}
  
	public void OpenOffer() {
		LoadControl("Offer");
	}
  
	public void OpenPowerUp(PZConsumableEffect fx) {
		// The panel is initialised with its data before it is shown.
		dfControl control = ControlWithName("PowerUpPanel");
		PZPowerUpPanelController panel = control.GetComponent<PZPowerUpPanelController>();
		panel.Init(fx);
		LoadControl(control);
	}
  
	public void OpenLoading() {
    if (!LoadingPopup.gameObject.activeSelf) {
      SetControlActive(LoadingPopup, true);
    }
	}
  
  public void CloseLoading() {
    SetControlActive(LoadingPopup, false);
  }
  
  public void OpenPreGameOver() {
    LoadControl("PreGameOver");
  }
  
  public void OpenPreGameWin() {
    LoadControl("PreGameWin");
  }
  
	public void OpenAnnouncement (int comboCounter) {
    dfControl control = ControlWithName("Announcement");
    // An announcement already on the stack is popped first so it is pushed again on top; unlike
    // LoadControl, this leaves the panel underneath enabled.
    if (hasLoadedControl(control)) {
      PopControl(control);
    }
    PZAnnouncementPopup panel = control.GetComponent<PZAnnouncementPopup>();
    PushControl(control);
    panel.Init(comboCounter);
  }
  
  public void OpenAnnouncement (string text) {
    dfControl control = ControlWithName("Announcement");
    if (hasLoadedControl(control)) {
      PopControl(control);
    }
    PZAnnouncementPopup panel = control.GetComponent<PZAnnouncementPopup>();
    PushControl(control);
    panel.Init(text);
  }


	public void OpenPreGameStart(PZLevel level)
	{
		dfControl control = ControlWithName("PreGameStart");
		PZPreGameStartPopup panel = control.GetComponent<PZPreGameStartPopup>();
		panel.Init(level);
		LoadControl(control);
	}
	
  public void OpenStore() {
    LoadControl("Store");
  }
  
  public void OpenCloudOverwrite()
  {
    LoadControl("CloudOverwrite");
  }
  
  public void OpenSettings()
  {
    LoadControl("Settings");
  }
  
  public void OpenRequests()
  {
    dfControl panel = ControlWithName("Requests");
    // Pushed only when not already on the stack, so repeated calls leave one copy.
    if (!hasLoadedControl(panel)) {
      DisableTopControl();
      PushControl(panel);
    }
  }
  
  public void OpenConfirmationPopup(string title, string message, System.Action ok, System.Action cancel) {
    Debug.Log("123** about to see confirmation with title " + title + " message " + message);
    
    
    BFConfirmationPopup panel = ConfirmationPopup.GetComponent<BFConfirmationPopup>();
    panel.Title = title;
    panel.Message = message;
    panel.onOk = ok;
    panel.onCancel = cancel;
    LoadControl(ConfirmationPopup);
  }
  
    
  public void OpenCloudConfirmationPopup() {
    // During gameplay the popup is deferred by setting OpenCloudOnGameEnd instead of opening it.
    if (!isGameplayOn) {
      OpenCloudConfirmationPopup(null);
    } else {
      OpenCloudOnGameEnd = true;
    }
  }
  public void OpenCloudConfirmationPopup(System.Action close) {
    dfControl control = ControlWithName("Cloud Confirmation");
    BFCloudConfirmationPopup panel = control.GetComponent<BFCloudConfirmationPopup>();
    panel.onClose = close;
    LoadControl(control);
    return;
  }
  
	
	public void OpenLevelStartForLevelNode(BFLevelNode node)
	{
    dfControl control = ControlWithName("Level Start");
    PZLevelStartController panel = control.GetComponent<PZLevelStartController>();
    panel.LevelNode = node;
    LoadControl(control);
	}
	
  public void OpenEnergyRefill() {
    LoadControl("Energy Refill");
  }
	
	public void OpenMessagePopup(string title, string message) {
    BFMessagePopup panel = MessagePopup.GetComponent<BFMessagePopup>();
    panel.Title = title;
    panel.Message = message;
		LoadControl(MessagePopup);
	}
  
  public void OpenNotification(string title, string message, bool showCheck) {
    dfControl control = ControlWithName("Notification");
    PZNotificationController panel = control.GetComponent<PZNotificationController>();
    // The leave tween waits 1 second when the checkmark shows and 3 seconds otherwise.
    panel.leaveTween.StartDelay =  (showCheck ? 1 : 3);
    panel.checkmark.IsVisible = showCheck;
    panel.titleLabel.Text = title;
    panel.bodyLabel.Text = message;
    LoadControl(control);
  }
  
  public void OpenNoMoreEnergyPopup() {
    OpenMessagePopup("Whoops!", Language.Get("EnergyFailBody"));
  }
  
  public void OpenNoMoreNodes() {
    OpenMessagePopup(Language.Get("AreaLockedTitle"), Language.Get("AreaLockedBody"));
  }
  
  public bool OpenCloudOnGameEnd = false;
  
  public void EnterGameplay() {
    
    // Gameplay does not start while the cloud confirmation popup is open.
    if (icloudDelegate.isShowingPopup) {
      return;
    }
    
    BFPlayer.Instance.PlayLevel();
    StartCoroutine(EnterGameplayCoroutine());
  }
  
  public BFiCloudDelegate icloudDelegate;
  
  private IEnumerator EnterGameplayCoroutine()
  {
    isGameplayOn = true;
    
    OpenLoading();
    // Each yield spreads the setup over separate frames while the loading popup is shown.
    yield return null;
    
    GameplayBoard.gameObject.SetActive(true);
    yield return null;
    
    SetControlActive(BaseControl, false);
    LoadControl("Gameplay");    
    yield return null;
    
    PZLevel level = GameplayBoard.GetComponent<PZLevel>();
    level.ConfigureLevel();
    level.Reset();
    GameplayBoard.GetComponent<PZBoardController>().InitializeBoard();
    yield return null;
    
    // If a cloud popup opened during setup, the switch is undone: the gameplay panel is popped,
    // the map restored, the board hidden, and one energy added to the player.
    if (icloudDelegate.isShowingPopup) {
      PopControl("Gameplay");
      yield return null;
      SetControlActive(BaseControl, true);
      yield return null;
      
      GameplayBoard.gameObject.SetActive(false);
      isGameplayOn = false;
      
      BFPlayer.Instance.addEnergy(1);
      yield return null;
    } else {
      OpenPreGameStart(level);
      yield return null;
    }
    CloseLoading();
  }
  public void LeaveGameplay(PZLevel level) {
    StartCoroutine(LeaveGameplayCoroutine(level));
  }
  private IEnumerator LeaveGameplayCoroutine(PZLevel level) {
    OpenLoading();
    yield return null;
    
    PZGardeFenMgr.SharedInstance.EndLevelExperiment();
    
    // Read before the board is deactivated, then used afterwards to choose the result panel.
    bool levelCleared = level.LevelCleared();
    
    PopControl("Gameplay");
    yield return null;
    
    SetControlActive(BaseControl, true);
    yield return null;

    GameplayBoard.gameObject.SetActive(false);
    isGameplayOn = false;
    yield return null;
    
    if (levelCleared) {
      OpenLevelCompleteForLevel(level);
    } else {
      OpenLevelFailedForLevel(level);
    }
    CloseLoading();
  }
  
  public void OpenLevelCompleteForLevel(PZLevel level) {
    dfControl control = ControlWithName("Level Complete");
    PZLevelCompleteController panel = control.GetComponent<PZLevelCompleteController>();
    panel.Init(level);
    LoadControl(control);
  }
  
  public void OpenLevelFailedForLevel(PZLevel level) {
    dfControl control = ControlWithName("Level Failed");
    PZLevelFailedController panel = control.GetComponent<PZLevelFailedController>();
    panel.Init(level);
    LoadControl(control);
  }
  
  public void EnableAutoSave() {
    BFCloud.SharedInstance.setAutosaveEnabled(true);
    BFSingleton<PZGameDataSaver>.Instance.autosaveToCloud();
  }
  #endregion

  #region Getters
  
  public float getDX() {
    // Horizontal centering shift for a 720-wide layout: a 1080-wide screen gives (1080 - 720) / 2
    // = 180.
    return (guiManager.GetScreenSize().x - 720) / 2f;
  }
  public float getDY() {
    // The vertical counterpart against 1280: a 1920-high screen gives (1920 - 1280) / 2 = 320.
    return (guiManager.GetScreenSize().y - 1280) / 2f;
  }
  #endregion
}
