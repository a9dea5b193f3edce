using UnityEngine;
using System;
using System.Collections.Generic;
using BFObjectExtensions;

/// <summary>
/// The player's Facebook side over FB: login (the first one grants the login coins, once per
/// profile), friends' scores for the map portraits, incoming requests, help requests sent to
/// friends and the level reached posted as the score. Created on first use; survives scene loads.
/// </summary>
public class BFFacebook : MonoBehaviour {
	/// <summary>
	/// Kept in the inventory, so the coins travel with the profile and its cloud copy.
	/// </summary>
	const string PROPERTY_FB_COINS_COLLECTED = "PROPERTY_FB_COINS_COLLECTED";
	public const int LOGIN_COINS = 50;
	public const string HELP_REQUEST_DATA = "help";
	public const int HELP_REQUEST_ENERGY = 1;

	/// <summary>
	/// Friend id to the level that friend has reached.
	/// </summary>
	public Dictionary<string, int> friendScores = new Dictionary<string, int>();
	public List<BFFacebookRequest> requests = new List<BFFacebookRequest>();

	public event Action OnScoresChanged;
	public event Action OnFBChanged;
	public event Action OnRequestsChanged;

	/// <summary>
	/// The best level posted as this player's score.
	/// </summary>
	int myScore;

	private static BFFacebook _SharedInstance = null;

	public static BFFacebook SharedInstance {
		get {
			if (_SharedInstance == null) {
				new GameObject("BFFacebook").AddComponent<BFFacebook>();
			}
			return _SharedInstance;
		}
	}

	void Awake() {
		if (_SharedInstance == null) {
			_SharedInstance = this;
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// A session kept from an earlier run loads the friends and requests at once.
	/// </summary>
	public void Init() {
		FB.Init(OnInitComplete);
	}

	void OnInitComplete() {
		if (FB.IsLoggedIn) {
			LoggedIn();
		}
	}

	/// <summary>
	/// Logs in when needed, then reloads scores and requests, raises OnFBChanged and calls back
	/// (callback may be null).
	/// </summary>
	public void Login(Action callback) {
		Action done = () => {
			if (FB.IsLoggedIn) {
				LoggedIn();
			}
			if (callback != null) callback();
		};
		if (FB.IsLoggedIn) {
			done();
		} else {
			FB.Login("publish_actions", done);
		}
	}

	void LoggedIn() {
		if (!AlreadyCollectedFBCoins()) {
			BFPlayer.Instance.inventory.SetResourceValue(PROPERTY_FB_COINS_COLLECTED, 1);
			// Saves the profile with the flag.
			BFPlayer.Instance.receiveCoins(LOGIN_COINS);
		}
		LoadScores();
		LoadRequests();
		this.Changed(OnFBChanged);
	}

	public bool AlreadyCollectedFBCoins() {
		return BFPlayer.Instance.inventory.GetResourceValue(PROPERTY_FB_COINS_COLLECTED) == 1;
	}

	/// <summary>
	/// Back from the background: requests and scores may have changed meanwhile.
	/// </summary>
	public void OnResume() {
		if (FB.IsLoggedIn) {
			LoadScores();
			LoadRequests();
		}
	}

	/// <summary>
	/// Asks friends for energy, logging in first when needed.
	/// </summary>
	public void SendHelpRequest() {
		if (!FB.IsLoggedIn) {
			Login(() => {
				if (FB.IsLoggedIn) SendHelpRequest();
			});
			return;
		}
		FB.AppRequest(Language.Get("FBHelpRequestMessage"), null, HELP_REQUEST_DATA, Language.Get("FBHelpRequestTitle"), null);
	}

	/// <summary>
	/// Posts the level as the score when it is beyond the best one posted; replays post nothing.
	/// </summary>
	public void LevelCompleted(int level) {
		if (!FB.IsLoggedIn || level <= myScore) return;
		myScore = level;
		FB.PostScore(level, null);
	}

	/// <summary>
	/// The accepted requests: each help request gives energy; every one is deleted.
	/// </summary>
	public void ProcessRequests(List<BFFacebookRequest> accepted) {
		foreach (BFFacebookRequest request in accepted) {
			if (request.data == HELP_REQUEST_DATA) {
				BFPlayer.Instance.addEnergy(HELP_REQUEST_ENERGY);
			}
			FB.DeleteAppRequest(request.id);
			requests.Remove(request);
		}
		this.Changed(OnRequestsChanged);
	}

	void LoadScores() {
		FB.GetScores(scores => {
			friendScores.Clear();
			foreach (FBUser user in scores) {
				if (user.id == FB.UserId) {
					myScore = user.score;
				} else {
					friendScores[user.id] = user.score;
				}
			}
			this.Changed(OnScoresChanged);
		});
	}

	void LoadRequests() {
		FB.GetAppRequests(list => {
			requests.Clear();
			foreach (FBAppRequest r in list) {
				requests.Add(new BFFacebookRequest(r.id, r.from.name, r.message, r.data));
			}
			this.Changed(OnRequestsChanged);
		});
	}
}
