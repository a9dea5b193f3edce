/*
 * Saves and loads the player as Base64-encoded JSON in a file under
 * Application.persistentDataPath, keeping a .BACKUP copy beside it. Before overwriting, Save
 * copies the current file to the backup. Once level 5 is unlocked, it also pushes the player to
 * the cloud when storage is online and autosave is on. Load reads the main file and falls back to
 * the backup on any exception. Initialize uses default player data when nothing loads, then fills
 * new fields when the saved game version differs from the running one. Results are reported
 * through the events.
 */
using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using BFStringExceptions;
using BFObjectExtensions;

public class PZGameDataSaver : BFSingleton<PZGameDataSaver>
{
	private const string CONST_PLAYER_SAVE_FILE = "Player.txt";
	
	// events
	public event Action	OnDataSaved;
	public event Action	OnDataLoaded;
	public event Action	OnNoDataToLoad;
	public event Action<Exception> OnErrorWhileSaving;
	public event Action<Exception> OnErrorWhileLoading;
	
  private string DataPath {
    get {
      return Application.persistentDataPath + "/" + CONST_PLAYER_SAVE_FILE;
    }
  }
  private string BackupPath {
    get {
      return DataPath + ".BACKUP";
    }
  }
  
	public void Initialize() {      
		// Load runs only when a file exists; defaults are loaded when the file is missing or Load
		// fails.
		if (!HasSavedData || !Load()) {
			BFPlayer.Instance.LoadDefaultData();
		}
    // Checked after loading, so it compares the version read from the save with the running bundle
    // version.
    if (GameVersionHasChangedAndHasSavedData) {
      BFPlayer.Instance.LoadDefaultDataForNewFields();
    }
	}

  private bool BackupFile() {
    try {
      // Copy errors, such as no file existing yet on the first save, are swallowed and reported as
      // false.
      File.Copy(DataPath, BackupPath, true);
      return true;
    } catch (Exception e) {
      BFDebug.NotUsed(e);
      return false;
    }
  }
  private bool RestoreBackupFile () {
    try {
      File.Copy(BackupPath, DataPath, true);
      return true;
    } catch (Exception e) {
      BFDebug.NotUsed(e);
      return false;
    }
  }

  // invocar despues de cada partida
  public bool Save()
  {
    // The previous file becomes the backup before it is overwritten, so the backup holds the prior
    // save.
    BackupFile();
    
    if (isReadyToSaveToCloud()) {
      autosaveToCloud();
    }
    
    try {
      string playerJSON = BFPlayer.Instance.SerializeToJSON();
      string playerEncodedJSON = playerJSON.Base64Encode();

      File.WriteAllText(DataPath, playerEncodedJSON);
      this.Notify(OnDataSaved);
      
      return true;
    } catch (Exception e) {
      this.Notify(OnErrorWhileSaving, e);
      return false;
    }
  }
  
  /// <summary>
  /// Throws on read or decode errors; Load catches them, tries the backup, then reports OnErrorWhileLoading.
  /// </summary>
  private bool LoadData (string path)
  {
    string playerEncodedJSON = File.ReadAllText(path);
    string playerJSON = playerEncodedJSON.Base64Decode();
    
    BFPlayer.Instance.DeserializeFromJSON(playerJSON);
    
    this.Notify(OnDataLoaded);
    return true;
  }
  
  // invocar al inicio del programa
  public bool Load ()
  {    
    if (HasSavedData) {
      try {
        LoadData(DataPath);
        return true;
      } catch (Exception e) {
        try {
          // Recovery copies the backup over the main file and loads again; if that also fails, the
          // first exception is the one reported.
          if (RestoreBackupFile()) {
            LoadData(DataPath);
            return true;
          }
        } catch (Exception backupError) {
          BFDebug.NotUsed(backupError);
        }
        this.Notify(OnErrorWhileLoading, e);
        return false;
      }
    } else {
      this.Notify(OnNoDataToLoad);
      return false;
    }
  }
  
  public delegate bool BFGameSaverDelegateIsReadyToSaveCloud();
  public BFGameSaverDelegateIsReadyToSaveCloud isDelegateReadyToSaveToCloud;
  
  private bool HasSavedData {
    get {
      return File.Exists(DataPath);
    }
  }
  
  private bool GameVersionHasChangedAndHasSavedData {
    get {
      CurrentBundleVersion b = new CurrentBundleVersion();
      // True only when a non-empty version is stored and it differs from CurrentBundleVersion's
      // version.
      bool existsPlayerGameVersion = !String.IsNullOrEmpty(BFPlayer.Instance.GameVersion);
      bool hasChanged = existsPlayerGameVersion && !(BFPlayer.Instance.GameVersion.Equals(b.version));
      return existsPlayerGameVersion && hasChanged && HasSavedData;
    }
  }

  private bool isReadyToSaveToCloud() {
    // Cloud saves begin once the player has unlocked level 5.
    return BFPlayer.Instance.hasUnlockedLevel(5);
  }
  
  public void autosaveToCloud() {
    bool isStorageOnline = BFCloud.SharedInstance.isOnline();
    bool isStorageEnabled = BFCloud.SharedInstance.isAutosaveEnabled();
    if (isStorageOnline) {
      if (isStorageEnabled) {
        BFCloud.SharedInstance.save(BFPlayer.Instance);
      }
    }
	}
  
  // Returns the player stored in the cloud, or null if there is none
  public BFPlayer loadFromCloud() {
    BFCloud storage = BFCloud.SharedInstance;
    if (storage.isOnline()) {
      string playerData = storage.loadPlayerData();
      // Offline storage or null or empty cloud data gives null; otherwise a fresh BFPlayer is
      // filled from the data.
      if (playerData != null && !playerData.Equals(string.Empty)) {
        BFPlayer player = new BFPlayer();
        player.DeserializeFromJSON(playerData);
        if (player != null) {
          return player;
        }
      } else {
        return null;
      }
    } else {
      return null;
    }
    return null;
	}
}
