/*
 * Tests that drive the game as the Player hosts it, through PlayerRun. Start sets up the scenes on
 * a data folder, optionally with a cloud file and a billing catalogue path, then starts them and
 * opens a fresh Commands reader. Run feeds it input lines such as tap, wait, check, node, pause
 * and resume. Top names the managed control with the highest ZOrder, and commands.Screen gives the
 * text the Contains checks search. A second Start on the same folder acts as a restart, so the
 * tests can check which saved state is read back from the BFPlayer, BFFacebook and BFCloud
 * instances.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The game's start-up jobs run as the Player hosts them: its scenes, its input lines.
public class PlayerJobsTests : PlayerRun
{
	[Fact]
	public void FirstRunGoesFromTheDownloadToLevelOne()
	{
		// A new, empty folder makes a first run, which enters the level by itself with 4 energy
		// and 75 coins shown and the downloading controller gone.
		Start(NewFolder());
		string screen = commands.Screen();
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(PZDownloadingController)));
		Assert.Equal("PreGameStart", Top());
		Assert.Contains("[Gameplay]", screen);
		Assert.Contains("Energy: 4", screen);
		Assert.Contains("Coins: 75", screen);
	}

	[Fact]
	public void QuittingTheLevelFailsItAndTheMapOpensLevelStart()
	{
		Start(NewFolder());
		// Quitting through the pause menu ends the level as failed. These are the same steps ToMap
		// takes, stopping before the panel closes.
		Run("wait 3", "tap Gameplay OpenPause", "tap Pause Quit", "wait 1");
		Assert.Equal("Level Failed", Top());
		Run("tap LevelFailed ClosePanel", "wait 1");
		Assert.Equal("Map", Top());
		// Choosing node 1 on the map opens Level Start with its target count of 12 and its limit
		// of 10 moves.
		Run("node 1", "wait 0.5");
		string screen = commands.Screen();
		Assert.Equal("Level Start", Top());
		Assert.Contains("Target1 <icon_popsicle_1>", screen);
		Assert.Contains("Count1: 12", screen);
		Assert.Contains("Moves: Beat it in 10 moves", screen);
	}

	[Fact]
	public void TheStoreListsTheCatalogueAndAPurchaseFails()
	{
		Start(NewFolder());
		ToMap();
		Run("tap HUD BuyCoins", "wait 0.5");
		Assert.Contains("Price: $0.99", commands.Screen());
		// The purchase does not complete, so a popup reports it and the coins stay at the starting
		// 75.
		Run("tap Store/Starter PurchaseProduct", "wait 0.5");
		Assert.Equal("MessagePopup", Top());
		Assert.Contains("did not go through", commands.Screen());
		Assert.Equal(75, BFPlayer.Instance.coins);
	}

	[Fact]
	public void AMissingCatalogueShowsTheStoreIsNotAvailable()
	{
		// The third argument is the billing path. A file that does not exist makes the map report
		// the store as unavailable.
		Start(NewFolder(), null, "/nonexistent.json");
		ToMap();
		Assert.Equal("MessagePopup", Top());
		Assert.Contains("The store is not available", commands.Screen());
	}

	[Fact]
	public void TheRefillBuysFiveEnergyForThirtySixCoinsAndASecondRunLoadsTheSavedProfile()
	{
		string folder = NewFolder();
		Start(folder);
		ToMap();
		// The FBMessage popup is closed before the refill. The refill leaves energy at 5 and coins
		// at 39, which is 75 less 36.
		Run("tap HUD BuyEnergy", "wait 1", "tap FBMessage ClosePanel", "wait 0.5", "tap EnergyRefill PurchaseEnergy", "wait 0.5");
		Assert.Equal(5, BFPlayer.Instance.energy);
		Assert.Equal(39, BFPlayer.Instance.coins);
		Assert.Equal("Map", Top());
		// Starting again on the same folder loads the profile saved by the first run.
		Start(folder);
		Assert.Contains("Coins: 39", commands.Screen());
	}

	// The billing stand-in answers unpaid; only this test's own call completes a purchase, and the
	// store delegate credits the product's coins, once.
	[Fact]
	public void ACompletedPurchaseCreditsTheProductsCoins()
	{
		Start(NewFolder());
		int coins = BFPlayer.Instance.coins;
		// Each key is appended to the product id prefix. The running total must match after every
		// call, so after starter and value the balance is the starting coins plus 170.
		var products = new Dictionary<string, int> { { "starter", 40 }, { "value", 130 }, { "veteran", 242 }, { "elite", 548 }, { "best", 1250 } };
		foreach (KeyValuePair<string, int> product in products) {
			Unibiller.CompletePurchaseForTest("com.evvoto.puzzlepop." + product.Key);
			coins += product.Value;
			Assert.Equal(coins, BFPlayer.Instance.coins);
		}
	}

	[Fact]
	public void TheOfferSendsAPlayerShortOfCoinsToTheStore()
	{
		Start(NewFolder());
		ToMap();
		// With 75 coins, the offer opens the Store instead and spends nothing.
		Run("tap MainMenu ToggleMenu", "wait 0.5", "tap MainMenu OpenOffer", "wait 0.5", "tap Offer PurchaseOffer", "wait 0.5");
		Assert.Equal("Store", Top());
		Assert.Equal(75, BFPlayer.Instance.coins);
	}

	[Fact]
	public void AcceptedRequestsGiveEnergyAndLeaveTheList()
	{
		Start(NewFolder());
		ToMap();
		Run("tap BottomPanel OpenRequests", "wait 0.5");
		Assert.Contains("Message: Ann sent you energy!", commands.Screen());
		// Only the first request cell is checked. Accepting gives 5 energy and leaves just Dan's
		// request.
		Run("check Requests/List/RequestCellPanel(Clone)/Selected on", "tap Requests HandleAcceptAll", "wait 0.5");
		Assert.Equal(5, BFPlayer.Instance.energy);
		Assert.Equal(new[] { "Dan" }, BFFacebook.SharedInstance.requests.Select(r => r.fromName).ToArray());
	}

	[Fact]
	public void SoundAndMusicSwitchedOffStayOffAfterARestart()
	{
		string folder = NewFolder();
		Start(folder);
		ToMap();
		Run("tap MainMenu ToggleMenu", "wait 0.5", "tap MainMenu OpenSettings", "wait 0.5", "check Settings/Sound off", "check Settings/Music off");
		// Switching sound off zeroes the map's AudioSource; after the restart, both it and the
		// board's clear sound stay at 0.
		Assert.Equal(0f, Scenes.Map.GetComponent<AudioSource>().volume);
		Start(folder);
		Assert.Equal(0f, Scenes.Map.GetComponent<AudioSource>().volume);
		Assert.Equal(0f, Scenes.Board.clearAudio.volume);
	}

	[Fact]
	public void TheMainMenuSlidesItsItemsInAndOut()
	{
		Start(NewFolder());
		ToMap();
		Assert.DoesNotContain("(Settings)", commands.Screen());
		Run("tap MainMenu ToggleMenu", "wait 0.5");
		Assert.Contains("(Settings)", commands.Screen());
		Run("tap MainMenu ToggleMenu", "wait 0.5");
		Assert.DoesNotContain("(Settings)", commands.Screen());
	}

	// On pause the reminders are scheduled anew: full energy and come back, only the latter at full
	// energy, none when switched off.
	[Fact]
	public void PauseSchedulesTheNotificationsAndResumeRefreshesFacebook()
	{
		Start(NewFolder());
		ToMap();
		Run("tap BottomPanel OpenRequests", "wait 0.5", "tap Requests ClosePanel", "wait 0.5");
		// The later checks read this same list after each pause, so they rely on pause rewriting
		// it in place.
		List<EtceteraNotification> scheduled = EtceteraAndroid.scheduledNotifications;
		// Emptying the requests makes resume's refresh show up as a count of 2.
		BFFacebook.SharedInstance.requests.Clear();
		Run("pause");
		Assert.Equal(2, scheduled.Count);
		// The full-energy reminder falls within 3590 to 3600 seconds, about an hour allowing for
		// time already passed. The come-back reminder is set 432000 seconds ahead, which is five
		// days.
		Assert.InRange(scheduled[0].secondsFromNow, 3590, 3600);
		Assert.Equal(Language.Get("NotifFullEnergy"), scheduled[0].subtitle);
		Assert.Equal(432000, scheduled[1].secondsFromNow);
		Assert.Equal(Language.Get("NotifComeBack"), scheduled[1].subtitle);
		Run("resume");
		Assert.Equal(2, BFFacebook.SharedInstance.requests.Count);
		// After the refill, energy is full, so only the come-back reminder is scheduled.
		Run("tap HUD BuyEnergy", "wait 1", "tap EnergyRefill PurchaseEnergy", "wait 0.5", "pause", "resume");
		Assert.Equal(432000, Assert.Single(scheduled).secondsFromNow);
		Run("tap MainMenu ToggleMenu", "wait 0.5", "tap MainMenu OpenSettings", "wait 0.5", "check Settings/Notifications off", "pause");
		Assert.Empty(scheduled);
	}

	[Fact]
	public void TakingTheCloudCopyReplacesTheProfile()
	{
		string folder = NewFolder();
		Start(folder);
		// Passing cloud.json as the cloud copy makes it differ from the local profile, which
		// brings up Cloud Confirmation.
		Start(folder, Path.Combine(Scenes.RepoRoot, "examples", "Player", "cloud.json"));
		Run("wait 1");
		Assert.Equal("Cloud Confirmation", Top());
		// Taking the cloud copy gives 300 coins and unlocks level 5.
		Run("tap CloudConfirmation UseCloud", "wait 1");
		Assert.Equal(300, BFPlayer.Instance.coins);
		Assert.True(BFPlayer.Instance.hasUnlockedLevel(5));
	}

	[Fact]
	public void KeepingTheLocalProfileSavesItToTheCloud()
	{
		string folder = NewFolder();
		Start(folder);
		Start(folder, Path.Combine(Scenes.RepoRoot, "examples", "Player", "cloud.json"));
		// Keeping the local profile leaves 75 coins and writes it to the cloud, so the next Start
		// shows no prompt.
		Run("wait 1", "tap CloudConfirmation UseLocal", "wait 1");
		Assert.Equal(75, BFPlayer.Instance.coins);
		Assert.False(BFCloud.SharedInstance.isCloudDataDifferentThanLocal(BFPlayer.Instance));
		Start(folder);
		Run("wait 1");
		Assert.NotEqual("Cloud Confirmation", Top());
	}
}
