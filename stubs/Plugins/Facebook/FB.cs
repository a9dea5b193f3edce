// Stand-in for the Facebook SDK's FB: a local user signs in; friends, scores and incoming requests come from a data file (not Facebook itself).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class FBUser {
	public string id;
	public string name;
	public int score;
}

public class FBAppRequest {
	public string id;
	public FBUser from;
	public string message;
	public string data;
	public string title;
}

/// <summary>
/// Calls answer at once. The sign-in and the deleted requests are kept in files in the data
/// folder, so they last across restarts; sent requests and posted scores are kept in memory.
/// </summary>
public static class FB {
	/// <summary>
	/// The run's data file: {"me": user, "friends": [user...], "requests": [request...]}, a user
	/// being {"id", "name", "score"} and a request {"id", "from": user, "message", "data"}.
	/// </summary>
	public static string DataFile;

	public static readonly List<FBAppRequest> SentRequests = new List<FBAppRequest>();
	public static readonly List<int> PostedScores = new List<int>();

	class Data {
		public FBUser me;
		public List<FBUser> friends = new List<FBUser>();
		public List<FBAppRequest> requests = new List<FBAppRequest>();
	}

	static string SessionFile {
		get { return Path.Combine(Application.persistentDataPath, "FacebookSession.txt"); }
	}

	static string DeletedFile {
		get { return Path.Combine(Application.persistentDataPath, "FacebookDeletedRequests.txt"); }
	}

	public static bool IsLoggedIn {
		get { return File.Exists(SessionFile); }
	}

	public static string UserId {
		get { return IsLoggedIn ? File.ReadAllText(SessionFile) : null; }
	}

	public static void Init(Action onInitComplete) {
		Debug.Log("FB: initialised");
		if (onInitComplete != null) onInitComplete();
	}

	/// <summary>
	/// The data file's user signs in.
	/// </summary>
	public static void Login(string scope, Action callback) {
		FBUser me = Load().me;
		File.WriteAllText(SessionFile, me.id);
		Debug.Log("FB: logged in as " + me.name + " (" + scope + ")");
		if (callback != null) callback();
	}

	/// <summary>
	/// The friends' scores and the user's own, which is the best of the file's and those posted.
	/// </summary>
	public static void GetScores(Action<List<FBUser>> callback) {
		Data data = Load();
		foreach (int score in PostedScores) data.me.score = Math.Max(data.me.score, score);
		List<FBUser> scores = new List<FBUser>(data.friends);
		scores.Add(data.me);
		callback(scores);
	}

	/// <summary>
	/// The incoming requests not deleted yet.
	/// </summary>
	public static void GetAppRequests(Action<List<FBAppRequest>> callback) {
		List<string> deleted = new List<string>(File.Exists(DeletedFile) ? File.ReadAllLines(DeletedFile) : new string[0]);
		callback(Load().requests.FindAll(r => !deleted.Contains(r.id)));
	}

	public static void DeleteAppRequest(string id) {
		File.AppendAllText(DeletedFile, id + "\n");
		Debug.Log("FB: request " + id + " deleted");
	}

	/// <summary>
	/// Sends a request to the given friends (null: the ones the user picks) and keeps it in
	/// SentRequests.
	/// </summary>
	public static void AppRequest(string message, string[] to, string data, string title, Action callback) {
		SentRequests.Add(new FBAppRequest { id = "sent" + (SentRequests.Count + 1), from = Load().me, message = message, data = data, title = title });
		Debug.Log("FB: request sent: " + title + " - " + message);
		if (callback != null) callback();
	}

	public static void PostScore(int score, Action callback) {
		PostedScores.Add(score);
		Debug.Log("FB: score " + score + " posted");
		if (callback != null) callback();
	}

	static Data Load() {
		return JsonConvert.DeserializeObject<Data>(File.ReadAllText(DataFile));
	}
}
