/*
 * Watches BFCloud for changes and opens the cloud confirmation popup when the cloud copy differs
 * from local player data. isShowingPopup stays true until that popup's close callback runs. While
 * set, it stops further prompts here and is checked by BFScenesManager before and during entry to
 * gameplay.
 */
using UnityEngine;

public class BFiCloudDelegate : MonoBehaviour
{
  public bool isShowingPopup;
  
  void OnEnable()
  {
    BFCloud.SharedInstance.OnCloudChanged += onCloudChanged;
  }
  
  void OnDisable()
  {
    BFCloud.SharedInstance.OnCloudChanged -= onCloudChanged;
  }
  
  void OnDestroy()
  {
    BFSingleton<PZGameDataSaver>.Instance.isDelegateReadyToSaveToCloud = null;
  }
  void Start () {
    BFCloud s = BFCloud.SharedInstance;
    
    //Force to load cloud data at start
    s.initialize();
    
    if (s.isOnline())
    {
    }
    
  }
  
  public void onCloudChanged()
  {
    // Ignored while a prompt is open, so repeated changes do not stack popups.
    if (isShowingPopup) return;
    BFCloud storage = BFCloud.SharedInstance;
    
    if (storage.isOnline()) {
      string dataFromCloud = storage.loadPlayerData();
      
      // Requires autosave to be enabled and the cloud data to be non-empty, then a difference from
      // local data and the ask-user setting.
      if (storage.isAutosaveEnabled() && dataFromCloud != null && !dataFromCloud.Equals(string.Empty)) {
        bool isCloudDifferent = storage.isCloudDataDifferentThanLocal(BFPlayer.Instance);
        
        if (isCloudDifferent && storage.isAskUserEnabled()) { // remote data is different than locat data, so we ask
          System.Action onClose = () => {
            isShowingPopup = false;
          };
          isShowingPopup = true;
          BFScenesManager.SharedInstance.OpenCloudConfirmationPopup(onClose);
        }
      }
    }
  }
}
