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
		Run("wait 3", "tap Gameplay OpenPause", "tap Pause Quit", "wait 1");
		Assert.Equal("Level Failed", Top());
		Run("tap LevelFailed ClosePanel", "wait 1");
		Assert.Equal("Map", Top());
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
		Run("tap Store/Starter PurchaseProduct", "wait 0.5");
		Assert.Equal("MessagePopup", Top());
		Assert.Contains("did not go through", commands.Screen());
		Assert.Equal(75, BFPlayer.Instance.coins);
	}

	[Fact]
	public void AMissingCatalogueShowsTheStoreIsNotAvailable()
	{
		Start(NewFolder(), null, "/nonexistent.json");
		ToMap();
		Assert.Equal("MessagePopup", Top());
		Assert.Contains("The store is not available", commands.Screen());
	}

	[Fact]
	public void TheRefillBuysFiveEnergyForThirtySixCoins()
	{
		Start(NewFolder());
		ToMap();
		Run("tap HUD BuyEnergy", "wait 1", "tap FBMessage ClosePanel", "wait 0.5", "tap EnergyRefill PurchaseEnergy", "wait 0.5");
		Assert.Equal(5, BFPlayer.Instance.energy);
		Assert.Equal(39, BFPlayer.Instance.coins);
		Assert.Equal("Map", Top());
	}

	[Fact]
	public void TheOfferSendsAPlayerShortOfCoinsToTheStore()
	{
		Start(NewFolder());
		ToMap();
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
		Run("check Requests/List/RequestCellPanel(Clone)/Selected on", "tap Requests HandleAcceptAll", "wait 0.5");
		Assert.Equal(5, BFPlayer.Instance.energy);
		Assert.Equal(new[] { "Dan" }, BFFacebook.SharedInstance.requests.Select(r => r.fromName).ToArray());
	}

	[Fact]
	public void TheSettingsSwitchesTurnSoundMusicAndNotificationsOffAndARestartKeepsThem()
	{
		string folder = NewFolder();
		Start(folder);
		ToMap();
		Run("tap MainMenu ToggleMenu", "wait 0.5", "tap MainMenu OpenSettings", "wait 0.5", "check Settings/Sound off", "check Settings/Music off", "check Settings/Notifications off");
		Assert.False(BFPlayer.Instance.soundsEnabled);
		Assert.Equal(0f, Scenes.Map.GetComponent<AudioSource>().volume);
		Assert.False(BFNotificationsManager.isNotificationEnabled());
		Start(folder);
		Assert.False(BFPlayer.Instance.soundsEnabled || BFPlayer.Instance.musicEnabled);
	}

	[Fact]
	public void TheMainMenuSlidesItsItemsIn()
	{
		Start(NewFolder());
		ToMap();
		Assert.DoesNotContain("(Settings)", commands.Screen());
		Run("tap MainMenu ToggleMenu", "wait 0.5");
		Assert.Contains("(Settings)", commands.Screen());
	}

	[Fact]
	public void PauseSchedulesTheNotificationsAndResumeRefreshesFacebook()
	{
		Start(NewFolder());
		ToMap();
		Run("tap BottomPanel OpenRequests", "wait 0.5", "tap Requests ClosePanel", "wait 0.5");
		EtceteraAndroid.scheduledNotifications.Clear();
		BFFacebook.SharedInstance.requests.Clear();
		Run("pause");
		Assert.Equal(2, EtceteraAndroid.scheduledNotifications.Count);
		Run("resume");
		Assert.Equal(2, BFFacebook.SharedInstance.requests.Count);
	}

	[Fact]
	public void ASecondRunLoadsTheSavedProfile()
	{
		string folder = NewFolder();
		Start(folder);
		ToMap();
		Run("tap HUD BuyEnergy", "wait 1", "tap FBMessage ClosePanel", "wait 0.5", "tap EnergyRefill PurchaseEnergy", "wait 0.5");
		Start(folder);
		Assert.Contains("Coins: 39", commands.Screen());
	}

	[Fact]
	public void TakingTheCloudCopyReplacesTheProfile()
	{
		string folder = NewFolder();
		Start(folder);
		Start(folder, Path.Combine(Scenes.RepoRoot, "examples", "Player", "cloud.json"));
		Run("wait 1");
		Assert.Equal("Cloud Confirmation", Top());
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
		Run("wait 1", "tap CloudConfirmation UseLocal", "wait 1");
		Assert.Equal(75, BFPlayer.Instance.coins);
		Assert.False(BFCloud.SharedInstance.isCloudDataDifferentThanLocal(BFPlayer.Instance));
		Start(folder);
		Run("wait 1");
		Assert.NotEqual("Cloud Confirmation", Top());
	}
}
