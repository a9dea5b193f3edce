// Stand-in for Google Play Games' PlayGameServices and GPGManager: sign-in succeeds locally and the cloud slots are kept in a file in the data folder (not Google Play itself).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Each call does its work at once and raises its event on the next frame, as the service answers
/// later; handlers added right after the call still hear it.
/// </summary>
public static class PlayGameServices {
	public static void authenticate() {
		GPGManager.Session.Authenticate();
	}

	public static bool isSignedIn() {
		return GPGManager.HasSession && GPGManager.Session.signedIn;
	}

	/// <summary>
	/// Sets the local copy of a slot; updateCloudDataForKey sends it to the cloud.
	/// </summary>
	public static void setStateData(string data, int key) {
		GPGManager.Session.state[key] = data;
	}

	/// <summary>
	/// The local copy of a slot (set, or loaded from the cloud); null when there is none.
	/// </summary>
	public static string stateDataForKey(int key) {
		string data = null;
		if (GPGManager.HasSession) GPGManager.Session.state.TryGetValue(key, out data);
		return data;
	}

	public static void updateCloudDataForKey(int key, bool useRemoteDataForConflictResolution) {
		GPGManager.Session.UpdateCloud(key);
	}

	public static void loadCloudDataForKey(int key, bool useRemoteDataForConflictResolution) {
		GPGManager.Session.LoadCloud(key);
	}
}

/// <summary>
/// The service's session: a hidden object kept across scene loads that holds the sign-in and the
/// local slots and delivers the events. Clearing every object ends the session, as an app restart
/// does; the cloud file stays.
/// </summary>
public class GPGManager : MonoBehaviour {
	public const string CloudFileName = "GooglePlayCloud.json";
	const string PlayerId = "local-player";

	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;
	public static event Action<string> loadCloudDataForKeyFailedEvent;
	public static event Action<int, string> loadCloudDataForKeySucceededEvent;
	public static event Action<string> updateCloudDataForKeyFailedEvent;
	public static event Action<int, string> updateCloudDataForKeySucceededEvent;

	internal bool signedIn;
	internal Dictionary<int, string> state = new Dictionary<int, string>();
	List<Action> pending = new List<Action>();

	static GPGManager session;

	internal static bool HasSession {
		get { return session != null; }
	}

	internal static GPGManager Session {
		get {
			if (session == null) {
				GameObject go = new GameObject("GPGManager");
				DontDestroyOnLoad(go);
				session = go.AddComponent<GPGManager>();
			}
			return session;
		}
	}

	static string CloudFile {
		get { return Path.Combine(Application.persistentDataPath, CloudFileName); }
	}

	internal void Authenticate() {
		signedIn = true;
		Debug.Log("GPG: signed in as " + PlayerId);
		pending.Add(() => Raise(authenticationSucceededEvent, PlayerId));
	}

	internal void LoadCloud(int key) {
		string data;
		if (!signedIn) {
			pending.Add(() => Raise(loadCloudDataForKeyFailedEvent, "not signed in"));
		} else if (!ReadCloud().TryGetValue(key, out data)) {
			pending.Add(() => Raise(loadCloudDataForKeyFailedEvent, "no cloud data for key " + key));
		} else {
			state[key] = data;
			pending.Add(() => Raise(loadCloudDataForKeySucceededEvent, key, data));
		}
	}

	internal void UpdateCloud(int key) {
		string data;
		if (!signedIn) {
			pending.Add(() => Raise(updateCloudDataForKeyFailedEvent, "not signed in"));
		} else if (!state.TryGetValue(key, out data)) {
			pending.Add(() => Raise(updateCloudDataForKeyFailedEvent, "no state data for key " + key));
		} else {
			Dictionary<int, string> cloud = ReadCloud();
			cloud[key] = data;
			File.WriteAllText(CloudFile, JsonConvert.SerializeObject(cloud));
			pending.Add(() => Raise(updateCloudDataForKeySucceededEvent, key, data));
		}
	}

	static Dictionary<int, string> ReadCloud() {
		return File.Exists(CloudFile) ? JsonConvert.DeserializeObject<Dictionary<int, string>>(File.ReadAllText(CloudFile)) : new Dictionary<int, string>();
	}

	static void Raise(Action<string> e, string message) {
		if (e != null) e(message);
	}

	static void Raise(Action<int, string> e, int key, string data) {
		if (e != null) e(key, data);
	}

	void Update() {
		List<Action> due = pending;
		pending = new List<Action>();
		foreach (Action a in due) a();
	}
}
