using UnityEngine;
using UnityGardeFen;

/// <summary>
/// Runs one GardeFen experiment per level, named "Level" and the level number. Its variation may
/// set the level's moves (data key "moves"), and when the level ends the coins spent in it are
/// tracked as the goal "coinsSpent". GardeFen is started once, with the application id and key from
/// the settings file Resources/GardeFen.txt (lines "applicationId=..." and "applicationKey=...").
/// </summary>
public class PZGardeFenMgr {
	private const string SETTINGS_FILE = "GardeFen";
	private const string MOVES_KEY = "moves";
	private const string COINS_SPENT_GOAL = "coinsSpent";

	private static PZGardeFenMgr _SharedInstance = null;

	public static PZGardeFenMgr SharedInstance {
		get {
			if (_SharedInstance == null) {
				_SharedInstance = new PZGardeFenMgr();
			}
			return _SharedInstance;
		}
	}

	/// <summary>
	/// Moves the running variation gives the level; 0 where it gives none.
	/// </summary>
	public int moves;
	public int coinsSpent;

	private SFVariation variation;
	private string experimentName;

	private bool started;

	/// <summary>
	/// Starts GardeFen once; the game calls it at startup so the backend can answer before a level starts.
	/// </summary>
	public void Init() {
		if (started) return;
		started = true;
		string applicationId = null;
		string applicationKey = null;
		TextAsset settings = (TextAsset)Resources.Load(SETTINGS_FILE, typeof(TextAsset));
		foreach (string line in settings.text.Split('\n')) {
			string[] pair = line.Split(new char[]{'='}, 2);
			if (pair.Length < 2) continue;
			if (pair[0].Trim() == "applicationId") applicationId = pair[1].Trim();
			else if (pair[0].Trim() == "applicationKey") applicationKey = pair[1].Trim();
		}
		SFManager.Init(applicationId, applicationKey);
	}

	/// <summary>
	/// Called by the level start popup and again when the board loads the level; while the same
	/// level's variation is running it is kept, so its start is tracked once and the coins add up.
	/// </summary>
	public void StartLevelExperiment() {
		Init();
		string name = "Level" + BFPlayer.Instance.currentLevel;
		if (variation != null && experimentName == name) return;
		experimentName = name;
		coinsSpent = 0;
		variation = SFManager.Instance.initExperiment(name);
		moves = (variation != null) ? (int)variation.VariationData(MOVES_KEY).DataToFloat(0) : 0;
	}

	public void EndLevelExperiment() {
		if (variation != null) {
			variation.trackQuantifiedGoal(COINS_SPENT_GOAL, coinsSpent);
			variation.endVariation();
		}
		variation = null;
		moves = 0;
		coinsSpent = 0;
	}
}
