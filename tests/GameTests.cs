/*
 * Exercises the player profile, energy, level progress, cloud autosave, Facebook login and
 * requests, and the level experiment, each test on its own data folder. NewPlayer re-runs the
 * app's setup on a folder, so a second call reads back what the first run saved; that is how
 * persistence is checked. FB keeps its sent requests and posted scores in static lists that
 * outlive a test, so the constructor empties them before each one. The experiment test runs a
 * local backend on a free port and points the SDK at it through an environment variable, then
 * restores both in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityGardeFen;
using Xunit;

// The game's scene-less jobs through its own singletons and real files in the data folder.
public class GameTests : TempFolders
{
	public GameTests()
	{
		// These lists are static. Without clearing them, a request or score from an earlier test
		// would break the Single and Equal checks below.
		FB.SentRequests.Clear();
		FB.PostedScores.Clear();
	}

	// A new run of the app on the data folder, as the Player starts one: the profile is loaded from it.
	static BFPlayer NewPlayer(string folder)
	{
		Scenes.Setup(folder);
		return BFPlayer.Instance;
	}

	[Fact]
	public void NewProfile_StartsAtLevelOneWithCoinsAndFullEnergy()
	{
		string folder = NewFolder();
		BFPlayer player = NewPlayer(folder);
		Assert.Equal(1, player.currentLevel);
		Assert.True(player.hasUnlockedLevel(1));
		Assert.False(player.hasUnlockedLevel(2));
		Assert.Equal(1, player.topUnlockedLevel);
		Assert.Equal(75, player.coins);
		Assert.Equal(BFPlayer.CONST_ENERGY_MAX, player.energy);
		Assert.Equal(0, player.secondsUntilEnergyIsFull());
		Assert.Equal(0, player.scrambleEffectCount + player.moreMovesEffectCount + player.clearRowsEffectCount);
		Assert.True(player.soundsEnabled && player.musicEnabled);
		Assert.Equal(new CurrentBundleVersion().version, player.GameVersion);
		Assert.True(BFCloud.SharedInstance.isAutosaveEnabled());
		Assert.True(BFCloud.SharedInstance.isAskUserEnabled());
		// A profile that hasn't changed yet writes no file, so a fresh folder stays empty.
		Assert.False(File.Exists(Path.Combine(folder, "Player.txt")));
	}

	[Fact]
	public void Profile_IsSavedAndLoadedOnTheNextRun_WithTheLastSaveAsBackup()
	{
		string folder = NewFolder();
		BFPlayer player = NewPlayer(folder);
		player.winCurrentLevelWith(2, 800);
		player.currentLevel = 2;
		// Level 1 has been won with 2 stars and 800 points. Playing level 2 now costs one energy
		// (5 to 4) and counts one retry.
		player.PlayLevel();
		DateTime stamp = player.lastEnergyUpdate;
		player.soundsEnabled = false;
		player.moreMovesEffectCount = 3;
		player.receiveCoins(25);
		// The coin gain has already written Player.txt, so this is the content before the explicit
		// save. save must move it to the .BACKUP file before writing the new content.
		string before = File.ReadAllText(Path.Combine(folder, "Player.txt"));
		player.save();
		Assert.Equal(before, File.ReadAllText(Path.Combine(folder, "Player.txt.BACKUP")));

		BFPlayer loaded = NewPlayer(folder);
		// 75 starting coins plus the 25 received. The DateTime stamp must round-trip exactly
		// through the saved text.
		Assert.Equal(100, loaded.coins);
		Assert.Equal(2, loaded.currentLevel);
		Assert.Equal(2, loaded.starsForLevel(1));
		Assert.Equal(800, loaded.scoreForLevel(1));
		Assert.Equal(4, loaded.energy);
		Assert.Equal(1, loaded.levelRetries);
		Assert.Equal(stamp, loaded.lastEnergyUpdate);
		Assert.Equal(3, loaded.moreMovesEffectCount);
		Assert.False(loaded.soundsEnabled);
		Assert.True(loaded.musicEnabled);
		Assert.Equal(new CurrentBundleVersion().version, loaded.GameVersion);
	}

	[Fact]
	public void CorruptSave_FallsBackToTheBackup_AndWithoutOneToANewProfile()
	{
		string folder = NewFolder();
		BFPlayer player = NewPlayer(folder);
		player.receiveCoins(25);
		player.receiveCoins(5);
		// After the two gains, Player.txt held 105 coins and the backup held the previous save
		// with 100. Breaking the main file makes the load take the backup's 100.
		File.WriteAllText(Path.Combine(folder, "Player.txt"), "{not a save");

		Assert.Equal(100, NewPlayer(folder).coins);

		// With both files unreadable, the load starts a new profile with the 75 starting coins.
		File.WriteAllText(Path.Combine(folder, "Player.txt"), "{not a save");
		File.WriteAllText(Path.Combine(folder, "Player.txt.BACKUP"), "{not a save");
		player = NewPlayer(folder);
		Assert.Equal(75, player.coins);
		Assert.True(player.hasUnlockedLevel(1));
	}

	[Fact]
	public void Energy_IsSpentRechargedAndCountedToFull()
	{
		string folder = NewFolder();
		BFPlayer player = NewPlayer(folder);
		player.PlayLevel();
		Assert.Equal(4, player.energy);
		Assert.Equal(1, player.levelRetries);
		// One missing point costs one recharge of 3600 seconds. The range allows a second to tick
		// between the spend and the check.
		Assert.InRange(player.secondsUntilEnergyIsFull(), 3599, 3600);
		Assert.Contains("[PZEvent] Map.UseEnergy", Host.Log);

		// Two more plays take energy from 4 to 2, so three points are missing and full is 3 × 3600
		// seconds away.
		player.PlayLevel();
		player.PlayLevel();
		Assert.Equal(2, player.energy);
		Assert.InRange(player.secondsUntilEnergyIsFull(), 3 * 3600 - 1, 3 * 3600);

		// 2.5 recharges' time: two points, the half is dropped.
		player.lastEnergyUpdate = DateTime.Now.AddSeconds(-9000);
		// 9000 / 3600 = 2.5, so energy goes from 2 to 4. The stamp moves to now, as the full 3600
		// seconds in the next check shows.
		player.refreshEnergy();
		Assert.Equal(4, player.energy);
		Assert.InRange(player.secondsUntilEnergyIsFull(), 3599, 3600);

		// The next run does not grant the same time again.
		player = NewPlayer(folder);
		// The refreshed stamp was saved, so reloading and refreshing again grants nothing and
		// energy stays 4.
		player.refreshEnergy();
		Assert.Equal(4, player.energy);
	}

	[Fact]
	public void Energy_StaysWithinZeroAndMax_AndAClockSetBackRestartsTheWait()
	{
		BFPlayer player = NewPlayer(NewFolder());
		// Energy is capped at the maximum, so 5 plus 3 stays 5.
		player.addEnergy(3);
		Assert.Equal(5, player.energy);
		// Thirty hours would be 30 points of recharge, yet after spending one the refresh only
		// fills back to 5.
		player.lastEnergyUpdate = DateTime.Now.AddHours(-30);
		player.removeEnergy(1);
		player.refreshEnergy();
		Assert.Equal(5, player.energy);
		// Spending more than is held floors at 0.
		player.removeEnergy(9);
		Assert.Equal(0, player.energy);

		// This stamp lies two hours in the future. The count treats the wait as starting now (5
		// missing points × 3600 seconds) and resets the stamp to the present, checked with five
		// seconds of slack.
		player.lastEnergyUpdate = DateTime.Now.AddHours(2);
		Assert.Equal(5 * 3600, player.secondsUntilEnergyIsFull());
		Assert.InRange((DateTime.Now - player.lastEnergyUpdate).TotalSeconds, 0, 5);
	}

	[Fact]
	public void StarsAndScores_KeepTheBest_AndAWinGivesOneStarAtLeast()
	{
		string folder = NewFolder();
		BFPlayer player = NewPlayer(folder);
		player.winCurrentLevelWith(3, 1200);
		// A worse result keeps the stored best. Stars and score are kept separately, so the next
		// win with 1 star but 1500 points raises only the score.
		player.winCurrentLevelWith(2, 900);
		Assert.Equal(3, player.starsForLevel(1));
		Assert.Equal(1200, player.scoreForLevel(1));
		player.winCurrentLevelWith(1, 1500);
		Assert.Equal(3, player.starsForLevel(1));
		Assert.Equal(1500, player.scoreForLevel(1));

		player.currentLevel = 2;
		player.PlayLevel();
		// A win with 0 stars is stored as 1 star and unlocks level 3. It also gives back the
		// energy the play spent, 4 back to 5.
		player.winCurrentLevelWith(0, 10);
		Assert.Equal(5, player.energy);

		player = NewPlayer(folder);
		Assert.Equal(1, player.starsForLevel(2));
		Assert.Equal(3, player.starsForLevel(1));
		Assert.Equal(1500, player.scoreForLevel(1));
		Assert.True(player.hasUnlockedLevel(3));
		Assert.Equal(0, player.starsForLevel(3));
	}

	[Fact]
	public void Unlocks_RaiseTheTopLevelOnly_AndRetriesResetOnAnotherLevel()
	{
		BFPlayer player = NewPlayer(NewFolder());
		// Unlocking works per level. The top rises to 7 and stays there after the lower unlock,
		// while level 5, below the top but never unlocked, stays locked.
		player.unlockLevel(7);
		player.unlockLevel(3);
		Assert.Equal(7, player.topUnlockedLevel);
		Assert.True(player.hasUnlockedLevel(3));
		Assert.False(player.hasUnlockedLevel(5));

		player.currentLevel = 3;
		player.PlayLevel();
		// Setting the same level again keeps its retry count; choosing another level resets it to
		// 0.
		player.currentLevel = 3;
		Assert.Equal(1, player.levelRetries);
		player.currentLevel = 7;
		Assert.Equal(0, player.levelRetries);
	}

	/// <summary>
	/// Reads slot 0 of the cloud file, a JSON map from slot number to saved text. Returns null when
	/// nothing has been uploaded.
	/// </summary>
	static string CloudSlot(string folder)
	{
		string file = Path.Combine(folder, GPGManager.CloudFileName);
		if (!File.Exists(file)) return null;
		return JsonConvert.DeserializeObject<Dictionary<int, string>>(File.ReadAllText(file))[0];
	}

	[Fact]
	public void CloudAutosave_StartsAtLevelFive_AndStopsWhenTurnedOff()
	{
		string folder = NewFolder();
		BFPlayer player = NewPlayer(folder);
		BFCloud.SharedInstance.initialize();
		// One frame lets the cloud setup finish before the checks.
		Host.Frame();
		// A change at level 1 is not uploaded; the upload only appears after level 5 is unlocked.
		player.receiveCoins(5);
		Assert.Null(CloudSlot(folder));

		player.unlockLevel(5);
		player.save();
		Assert.Equal(player.SerializeToJSON(), CloudSlot(folder));

		// With autosave off, later changes leave the slot as it was.
		BFCloud.SharedInstance.setAutosaveEnabled(false);
		string saved = CloudSlot(folder);
		player.receiveCoins(5);
		Assert.Equal(saved, CloudSlot(folder));
	}

	[Fact]
	public void FacebookLogin_GivesTheLoginCoinsOnce_AndLoadsFriendsAndRequests()
	{
		string folder = NewFolder();
		BFPlayer player = NewPlayer(folder);
		bool called = false;
		// The callback has run by the time Login returns, so the checks below see its effects at
		// once.
		BFFacebook.SharedInstance.Login(() => called = true);
		Assert.True(called);
		Assert.True(FB.IsLoggedIn);
		// The login coins are given once. The second Login below must not add them again, as the
		// coin count after the reload shows.
		Assert.Equal(75 + BFFacebook.LOGIN_COINS, player.coins);
		Assert.True(BFFacebook.SharedInstance.AlreadyCollectedFBCoins());
		Assert.Equal(6, BFFacebook.SharedInstance.friendScores["1004"]);
		Assert.Equal(2, BFFacebook.SharedInstance.requests.Count);
		BFFacebook.SharedInstance.Login(null);

		// Next run: the kept session logs in at Init, and the saved profile remembers the coins.
		player = NewPlayer(folder);
		// Init restores the kept session and reloads the two requests.
		BFFacebook.SharedInstance.Init();
		Assert.Equal(2, BFFacebook.SharedInstance.requests.Count);
		Assert.Equal(75 + BFFacebook.LOGIN_COINS, player.coins);
	}

	[Fact]
	public void FacebookRequests_HelpGivesEnergy_AndEveryAcceptedOneIsDeleted()
	{
		string folder = NewFolder();
		BFPlayer player = NewPlayer(folder);
		player.PlayLevel();
		player.PlayLevel();
		player.PlayLevel();
		BFFacebook facebook = BFFacebook.SharedInstance;
		facebook.Login(null);
		int changes = 0;
		facebook.OnRequestsChanged += () => changes++;
		// The two pending requests plus a gift that was never pending.
		List<BFFacebookRequest> accepted = new List<BFFacebookRequest>(facebook.requests);
		accepted.Add(new BFFacebookRequest("gift1", "Ben", "A gift", "gift"));
		// Energy goes from 2 (after three plays) to 4. The request list ends empty, and the change
		// event fires once for the whole batch.
		facebook.ProcessRequests(accepted);
		Assert.Equal(4, player.energy);
		Assert.Empty(facebook.requests);
		Assert.Equal(1, changes);

		// The accepted requests were deleted, so a resume brings none back; the energy gain was
		// also saved.
		facebook.OnResume();
		Assert.Empty(facebook.requests);
		Assert.Equal(4, NewPlayer(folder).energy);
	}

	[Fact]
	public void FacebookHelpRequest_LogsInFirst_AndLevelScoresArePostedOnlyWhenBeyondTheBest()
	{
		NewPlayer(NewFolder());
		BFFacebook facebook = BFFacebook.SharedInstance;
		// This completion comes before any login and never shows up in PostedScores.
		facebook.LevelCompleted(2);
		// Sending a help request while logged out logs in first. The NotEqual check rules out a
		// title that fell back to the untranslated key.
		facebook.SendHelpRequest();
		Assert.True(FB.IsLoggedIn);
		FBAppRequest sent = Assert.Single(FB.SentRequests);
		Assert.Equal(BFFacebook.HELP_REQUEST_DATA, sent.data);
		Assert.Equal(Language.Get("FBHelpRequestTitle"), sent.title);
		Assert.NotEqual("FBHelpRequestTitle", sent.title);

		// Only a new best is posted: 3 posts, the repeated 3 and the lower 2 don't, and 4 does.
		facebook.LevelCompleted(3);
		facebook.LevelCompleted(3);
		facebook.LevelCompleted(2);
		facebook.LevelCompleted(4);
		Assert.Equal(new List<int> { 3, 4 }, FB.PostedScores);
	}

	[Fact]
	public void LevelExperiment_OverridesMovesAndTracksTheCoinsSpent()
	{
		int port = GardeFenTests.FreePort();
		GardeFenBackend backend = new GardeFenBackend(port, Path.Combine(Scenes.RepoRoot, "stubs", "GardeFenBackend", "experiments.json"));
		backend.Start();
		string url = Environment.GetEnvironmentVariable("GARDEFEN_BACKEND_URL");
		Environment.SetEnvironmentVariable("GARDEFEN_BACKEND_URL", "http://127.0.0.1:" + port + "/");
		try {
			BFPlayer player = NewPlayer(NewFolder());
			// Clears the SDK's static variation cache, so a variation kept by another test in this
			// process can't decide the moves.
			typeof(SFManager).Assembly.GetType("UnityGardeFen.SFLocalCache").GetField("_localVariations", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			PZGardeFenMgr manager = PZGardeFenMgr.SharedInstance;
			manager.Init();
			// Up to 300 frames for the backend fetch to leave INIT_BACKEND.
			for (int i = 0; i < 300 && SFManager.Instance.currentState == SFManager.STATE.INIT_BACKEND; i++) {
				Host.Frame();
			}
			Assert.Equal(SFManager.STATE.INIT, SFManager.Instance.currentState);
			manager.StartLevelExperiment();
			// Level 1 gets no moves from the experiment, so moves stay 0.
			Assert.Equal(0, manager.moves);
			manager.EndLevelExperiment();

			player.currentLevel = 2;
			manager.StartLevelExperiment();
			Assert.Contains(manager.moves, new[] { 16, 22 });
			// The variation name is derived from the moves value, so it can be matched in the
			// tracking URLs.
			string variation = manager.moves == 16 ? "short" : "long";
			manager.coinsSpent += 30;
			// A second start while the experiment runs sends no second __start. The coins add up
			// to 30 + 10 = 40 and are reported once, at the end.
			manager.StartLevelExperiment();
			manager.coinsSpent += 10;
			manager.EndLevelExperiment();
			// Host's private request list, read by reflection, holds every URL the engine was
			// asked to fetch.
			List<string> hits = ((IEnumerable<WWW>)typeof(Host).GetField("requests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Select(w => w.url).ToList();
			Assert.Single(hits, h => h.Contains("&ec=Level2&ea=" + variation + "&el=__start&"));
			Assert.Single(hits, h => h.Contains("&ec=Level2&ea=" + variation + "&el=coinsSpent&ev=40&"));
			Assert.Single(hits, h => h.Contains("&ec=Level2&ea=" + variation + "&el=__end&"));
			Assert.Equal(0, manager.moves);
		} finally {
			Environment.SetEnvironmentVariable("GARDEFEN_BACKEND_URL", url);
			backend.Stop();
		}
	}
}
