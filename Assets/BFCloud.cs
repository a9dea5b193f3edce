/*
 * Keeps the player's save as one JSON string in cloud state key 0 through PlayGameServices, and
 * keeps two local options in PlayerPrefs. initialize starts authentication and subscribes the
 * static handlers. A successful sign-in requests key 0 from the cloud, and a successful load calls
 * refresh on the shared instance, which raises OnCloudChanged. save, loadPlayerData, hasData and
 * isCloudDataDifferentThanLocal all go through the __GPlay__ helpers to that same key 0.
 */
using UnityEngine;
using System;
public class BFCloud
{
	
	private static string PROPERTY_AUTOSAVE = "PROPERTY_AUTOSAVE";    
	private static string PROPERTY_ASK_USER_DISABLED = "PROPERTY_ASK_USER_DISABLED";
	private static object _Lock = new object ();
	private static BFCloud _SharedInstance = null;

	/// <summary>
	/// Lazily created singleton; the null test is repeated inside the lock so two threads that both
	/// saw null still create a single instance.
	/// </summary>
	public static BFCloud SharedInstance {
		get {
			if (_SharedInstance == null) {
				lock(_Lock) {
					if (_SharedInstance == null) _SharedInstance = new BFCloud ();	
				}
			}
			return _SharedInstance;
		}
	}

	
	#region Implementation (do not use!)
	private static bool __GPlay__IsOnline()
	{
		return PlayGameServices.isSignedIn ();
	}
	/// <summary>
	/// Sets the key 0 state to the string, then asks for key 0 to be pushed to the cloud; the
	/// result is true whatever the upload later does.
	/// </summary>
	private static bool __GPlay__SavePlayerData(string json)
	{
		PlayGameServices.setStateData(json, 0);
		PlayGameServices.updateCloudDataForKey (0, true);
		return true;
	}    
	private static string __GPlay__LoadPlayerData()
	{
		return PlayGameServices.stateDataForKey (0);
	}    
	/// <summary>
	/// Call once: each call subscribes every handler again, so each event would run its handler
	/// once per call made.
	/// </summary>
	private static void __GPlay__Initialize()
	{
		PlayGameServices.authenticate ();
		GPGManager.authenticationSucceededEvent+=__GPlay__authenticationSucceededEvent;
		GPGManager.authenticationFailedEvent+=__GPlay__authenticationFailedEvent;		
		GPGManager.loadCloudDataForKeyFailedEvent+=__GPlay__loadCloudDataForKeyFailedEvent;	
		GPGManager.loadCloudDataForKeySucceededEvent+=__GPlay__loadCloudDataForKeySucceededEvent;
		GPGManager.updateCloudDataForKeyFailedEvent+=__GPlay__updateCloudDataForKeyFailedEvent;	
		GPGManager.updateCloudDataForKeySucceededEvent+=__GPlay__updateCloudDataForKeySucceededEvent;
	}
    #endregion

	/// <summary>
	/// PlayerPrefs.GetInt returns 0 for a missing key, so asking stays on until
	/// setAskUserEnabled(false) stores 1.
	/// </summary>
	public bool isAskUserEnabled ()
	{     
		return UnityEngine.PlayerPrefs.GetInt (PROPERTY_ASK_USER_DISABLED) == 0;
	}

	public void setAskUserEnabled (bool enabled)
	{         
		UnityEngine.PlayerPrefs.SetInt (PROPERTY_ASK_USER_DISABLED, enabled ? 0 : 1);	
		UnityEngine.PlayerPrefs.Save ();
	}

	/// <summary>
	/// Here a missing key also reads as 0, so autosave starts off.
	/// </summary>
	public bool isAutosaveEnabled ()
	{     
		return UnityEngine.PlayerPrefs.GetInt (PROPERTY_AUTOSAVE) == 1;
	}

	public void setAutosaveEnabled (bool autosave)
	{         
		UnityEngine.PlayerPrefs.SetInt (PROPERTY_AUTOSAVE, autosave ? 1 : 0);	
		UnityEngine.PlayerPrefs.Save ();
	}

	public bool save (BFPlayer p)
	{       
		return __GPlay__SavePlayerData(p.SerializeToJSON());
	}	

	public bool isOnline ()
	{
		return __GPlay__IsOnline ();
	}

	public string loadPlayerData()
	{
		return __GPlay__LoadPlayerData();
	}
	
	/// <summary>
	/// Offline always counts as no difference. Otherwise the key 0 string is parsed into a new
	/// BFPlayer and compared with p through BFPlayer.Equals.
	/// </summary>
	public bool isCloudDataDifferentThanLocal (BFPlayer p)
	{

		if ( !isOnline () ) return false;		
		
		string json = loadPlayerData ();
		BFPlayer cloudPlayer = new BFPlayer ();	
		cloudPlayer.DeserializeFromJSON (json);
		return !cloudPlayer.Equals(p);
	}
	
	public bool hasData ()
	{
		string json = loadPlayerData ();
		return json != null && !json.Equals (string.Empty);
	}		
	
	public void initialize ()
	{
		__GPlay__Initialize ();
	}

	public event Action OnCloudChanged;
	
	public void refresh ()
	{
		if (OnCloudChanged != null) {
			OnCloudChanged();
		}
	}
	
	private static void __GPlay__authenticationSucceededEvent(string e)
	{
		PlayGameServices.loadCloudDataForKey (0, true);
	}		
	private static void __GPlay__authenticationFailedEvent(string e)
	{	
	}	
	private static void __GPlay__loadCloudDataForKeyFailedEvent(string e)
	{
	}
	private static void __GPlay__loadCloudDataForKeySucceededEvent(int i, string e)
	{
		SharedInstance.refresh();
	}
	private static void __GPlay__updateCloudDataForKeyFailedEvent(string e)
	{
	}
	private static void __GPlay__updateCloudDataForKeySucceededEvent(int i, string e)
	{
	}
}
