/*
 * Drives the game's screens through PlayerRun's script runner. Run takes commands such as tap,
 * wait, swap, scroll and check; Top names the panel on top; commands.Screen describes what is
 * shown. Most tests start a new profile in level 1 and walk on from there, while the last group
 * builds single components on bare GameObjects and steps frames through Host. The energy figures
 * follow from a start of 5 and one point per level start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The world map, the tutorial, the pause, the pre-game and result screens, the requests' select-all,
// the art loaders and the small display components, as the Player hosts them.
public class MapAndScreensTests : PlayerRun
{
	static string Regions()
	{
		// Region controls in map order, with the instantiation suffix stripped.
		return string.Join(" ", Scenes.MapScroll.Controls.Select(r => r.name.Replace("(Clone)", "")));
	}

	[Fact]
	public void TheMapHoldsTheRegionsAroundTheLevelAndLoadsOthersWhileScrolling()
	{
		Start(NewFolder());
		ToMap();
		// At level 1 the map holds five regions, highest first. Scrolling 4250 moves the window up
		// two regions, and scrolling back restores it.
		Assert.Equal("Region5 Region4 Region3 Region2 Region1", Regions());
		Run("scroll 4250", "wait 1");
		Assert.Equal("Region7 Region6 Region5 Region4 Region3", Regions());
		Run("scroll -6000", "wait 1");
		Assert.Equal("Region5 Region4 Region3 Region2 Region1", Regions());
		Assert.Contains("avatar at node 1", commands.Screen());
	}

	[Fact]
	public void FriendsStandOnTheirLevelsNodesAndTheMapsEndIsLocked()
	{
		Start(NewFolder());
		ToMap();
		Assert.DoesNotContain("friends", commands.Screen());
		// Friends appear only after the requests panel has been opened and closed. Each friend
		// stands on their level's node, and friends who share a node are listed together.
		Run("tap BottomPanel OpenRequests", "wait 0.5", "tap Requests ClosePanel", "wait 0.5");
		string screen = commands.Screen();
		Assert.Contains("friends 1001 at node 2", screen);
		Assert.Contains("friends 1002 1003 at node 3", screen);
		Assert.Contains("friends 1004 at node 6", screen);
		// The end of the map opens a message popup rather than a level.
		Run("tap EndOfWorld OpenPopup", "wait 0.5");
		Assert.Equal("MessagePopup", Top());
		Assert.Contains("Title: Area locked", commands.Screen());
	}

	[Fact]
	public void LevelOnesTutorialShowsTheSwapAndGoesOnAfterIt()
	{
		Start(NewFolder());
		// Three seconds let the pre-game screen give way to the board.
		Run("wait 3");
		PZTutorialController tutorial = Scenes.Board.GetComponent<PZTutorialController>();
		Assert.True(tutorial.tutorialPanel.gameObject.activeSelf);
		Assert.Equal(Language.Get("Tutorial_1_1"), tutorial.mainLabel.Text);
		// 121 tile overlays are shown while the tutorial's first step is up.
		Assert.Equal(121, tutorial.tileOverlays.Count);
		// The swap the tutorial shows moves it to its second step, which can be closed; closing it
		// removes the overlays.
		Run("swap 4 3 4 4", "wait 10");
		Assert.Equal(Language.Get("Tutorial_1_2"), tutorial.mainLabel.Text);
		Assert.True(tutorial.closeTutorialButton.gameObject.activeSelf);
		Run("tap Gameplay CloseTutorial");
		Assert.False(tutorial.tutorialPanel.gameObject.activeSelf);
		Assert.Empty(tutorial.tileOverlays);
	}

	[Fact]
	public void PauseStopsTimeContinueResumesAndRestartStartsTheLevelAgain()
	{
		Start(NewFolder());
		Run("wait 3", "swap 4 3 4 4", "wait 10", "tap Gameplay OpenPause", "wait 1");
		// Pausing stops game time, and Continue sets it back to 1.
		Assert.Equal(0f, Time.timeScale);
		Run("tap Pause Continue", "wait 0.5");
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal("Gameplay", Top());
		// Level 1 starts with 10 moves and the swap used one, leaving 9. The restart brings back
		// 10 moves and zero points.
		Assert.Equal(9, Scenes.Board.level.maxMoves);
		Run("tap Gameplay OpenPause", "tap Pause Restart", "wait 4");
		Assert.Equal("Gameplay", Top());
		Assert.Equal(10, Scenes.Board.level.maxMoves);
		Assert.Equal(0, Scenes.Board.level.points);
		// Two level starts from 5 energy: the first play and the restart.
		Assert.Equal(3, BFPlayer.Instance.energy);
	}

	[Fact]
	public void RestartWithNoEnergyShowsItsMessageUnderThePauseAndTheMessageCloses()
	{
		Start(NewFolder());
		// 5 − 1 for the level start − 4 leaves 0, so the restart can't be paid for.
		BFPlayer.Instance.removeEnergy(4);
		Run("wait 3", "tap Gameplay OpenPause", "tap Pause Restart", "wait 1");
		Assert.Equal("MessagePopup", Top());
		Run("tap MessagePopup Close", "wait 1");
		// The message sits above the pause screen, and closing it returns to the pause rather than
		// the board.
		Assert.Equal("Pause", Top());
	}

	[Fact]
	public void PreGameStartGivesWayToPlayAndLevelFailedsReplayPlaysAgain()
	{
		Start(NewFolder());
		// Input stays off while the pre-game screen shows.
		Assert.False(Scenes.Board.InputEnabled);
		Run("wait 3");
		Assert.Equal("Gameplay", Top());
		Assert.True(Scenes.Board.InputEnabled);
		// Quitting leads to the level-failed screen. Replay starts the level again at a second
		// point, 5 − 2 = 3.
		Run("tap Gameplay OpenPause", "tap Pause Quit", "wait 1", "tap LevelFailed Replay", "wait 4");
		Assert.Equal("Gameplay", Top());
		Assert.True(Scenes.Board.InputEnabled);
		Assert.Equal(3, BFPlayer.Instance.energy);
	}

	[Fact]
	public void SelectAllChecksEveryRequestAndAcceptTakesThemAll()
	{
		Start(NewFolder());
		ToMap();
		Run("tap BottomPanel OpenRequests", "wait 0.5", "check Requests/SelectAll on");
		Assert.All(Scenes.Roots.SelectMany(r => r.GetComponentsInChildren<PZRequestCellController>()), c => Assert.True(c.selectedCheckbox.IsChecked));
		// Select-all follows the single boxes both ways.
		dfCheckbox selectAll = Commands.Find("Requests/SelectAll").GetComponent<dfCheckbox>();
		// Unchecking one box clears select-all, and checking it again sets select-all back.
		Run("check Requests/List/RequestCellPanel(Clone)/Selected off");
		Assert.False(selectAll.IsChecked);
		Run("check Requests/List/RequestCellPanel(Clone)/Selected on");
		Assert.True(selectAll.IsChecked);
		Run("tap Requests HandleAcceptAll", "wait 0.5");
		Assert.Empty(BFFacebook.SharedInstance.requests);
		// Accepting all empties the requests, and energy ends at 5.
		Assert.Equal(5, BFPlayer.Instance.energy);
	}

	// The bundles' address is not on this machine: the art comes from its copies in Resources (the
	// downloading screen's background fitted to the screen's width), and a bundle without one is
	// asked for again after each offline error.
	[Fact]
	public void TheArtLoadsFromResourcesAndAMissingBundleIsRetriedOffline()
	{
		Scenes.Setup(NewFolder());
		Application.LoadLevel("DownloadScene");
		Host.Frame();
		dfTextureSprite background = Commands.Find("Downloading/Background").GetComponent<dfTextureSprite>();
		Host.Run(1);
		// The SD background is used and sized to 720 × 1280.
		Assert.Equal("DownloadingBackground_SD", background.Texture.name);
		Assert.Equal(new Vector2(720, 1280), background.Size);
		dfAtlas atlas = Commands.Find("Atlas").GetComponent<dfAtlas>();
		// The atlas gets a replacement that holds the node_locked sprite.
		Assert.NotNull(atlas.Replacement);
		Assert.NotNull(atlas["node_locked"]);
		var loader = new BFAssetBundleLoader();
		// Half a second later no object has loaded and a new download has replaced the first, so
		// the bundle was requested again.
		Scenes.Manager.StartCoroutine(loader.LoadBundle<Sprite>("Missing", 1));
		WWW first = loader.download;
		Host.Run(0.5f);
		Assert.Null(loader.Obj);
		Assert.NotSame(first, loader.download);
	}

	[Fact]
	public void TheSmallDisplayComponentsDoTheirWork()
	{
		Start(NewFolder());
		// The view is centred: 0.078125 + 0.84375 + 0.078125 = 1, with equal bands above and
		// below.
		Assert.Equal(0.84375f, Camera.main.rect.height, 4);
		Assert.Equal(0.078125f, Camera.main.rect.y, 4);
		Run("wait 3");
		Transform spinner = Scenes.Manager.LoadingPopup.GetComponent<PZLoadingPopup>().spiner.transform;
		Quaternion before = spinner.rotation;
		Run("wait 1");
		// While the loading popup is hidden the spinner doesn't turn; after quitting to the map it
		// has turned.
		Assert.Equal(before, spinner.rotation);
		Run("tap Gameplay OpenPause", "tap Pause Quit", "wait 1", "tap LevelFailed ClosePanel", "wait 1");
		Assert.NotEqual(before, spinner.rotation);
		string screen = commands.Screen();
		Assert.DoesNotContain("Loading...", screen);
		Assert.Contains("Version: Version " + new CurrentBundleVersion().version, screen);
		// 33.3 ms per frame is 1000 / 30.
		Assert.Contains("GUI: 33.3 ms (30 fps)", screen);
	}

	// Components that no scene of the game places, each on an object as a scene would hold it.
	[Fact]
	public void AFrameAnimationPlaysItsNumberedFramesLoopingOrStopsOnTheLast()
	{
		string frames = NewFolder();
		Directory.CreateDirectory(frames);
		for (int i = 1; i <= 3; i++) {
			// Three empty image files, named walk0001 to walk0003, in a folder used as Resources.
			File.WriteAllBytes(Path.Combine(frames, "walk000" + i + ".png"), new byte[0]);
		}
		Host.Reset();
		Host.ResourcesPath = frames;
		dfTextureSprite sprite = new GameObject("Walk").AddComponent<dfTextureSprite>();
		BFTextureSpriteAnimator animator = sprite.gameObject.AddComponent<BFTextureSpriteAnimator>();
		animator.Load("walk");
		animator.Play();
		var shown = new List<string> { sprite.Texture.name };
		for (int i = 0; i < 30; i++) {
			Host.Frame();
			if (shown.Last() != sprite.Texture.name) {
				shown.Add(sprite.Texture.name);
			}
		}
		// Looping plays frames 1, 2 and 3, then returns to 1.
		Assert.Equal(new[] { "walk0001", "walk0002", "walk0003", "walk0001" }, shown.Take(4));
		animator.loops = false;
		// With loops off, a fresh Load and Play stops on the last frame.
		animator.Load("walk");
		animator.Play();
		Host.Run(1);
		Assert.Equal("walk0003", sprite.Texture.name);
	}

	[Fact]
	public void ASpinCalledAgainMidTurnEndsAtItsStartingRotation()
	{
		BFRotateAnimator spinner = new GameObject("Cell").AddComponent<BFRotateAnimator>();
		Quaternion start = spinner.transform.rotation;
		spinner.AnimatedRotate();
		Host.Run(0.1f);
		// A second call mid-turn must still end at the starting rotation once the time has passed.
		spinner.AnimatedRotate();
		Host.Run(1);
		Assert.Equal(start, spinner.transform.rotation);
	}

	[Fact]
	public void APanelToggleHidesAndShowsItsPanel()
	{
		dfPanel panel = new GameObject("Panel").AddComponent<dfPanel>();
		PanelController toggle = new GameObject("Toggle").AddComponent<PanelController>();
		toggle.targetPanel = panel;
		// The panel starts visible: the first toggle hides it, and the second shows it again.
		toggle.ToggleVisibility();
		Assert.False(panel.IsVisible);
		toggle.ToggleVisibility();
		Assert.True(panel.IsVisible);
	}

	[Fact]
	public void MoveToMainLoadsTheMap()
	{
		Scenes.Setup(NewFolder());
		GameObject splash = new GameObject("Splash");
		splash.AddComponent<PZMoveToMain>();
		Host.Run(0.5f);
		// Unity's bool test gives false for a destroyed object, so the splash is gone once the
		// scenes manager has loaded.
		Assert.False(splash);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(BFScenesManager)));
	}

	// A scene may wake a managed control before its scenes manager: the control gets the scene's manager.
	[Fact]
	public void AManagedControlWakingFirstGetsTheScenesManager()
	{
		Scenes.Setup(NewFolder());
		BFScenesManager manager = null;
		Host.RegisterScene("Panels", () => {
			dfPanel panel = new GameObject("Panel").AddComponent<dfPanel>();
			panel.gameObject.AddComponent<BFManagedControl>().introTween = panel.gameObject.AddComponent<dfTweenVector3>();
			manager = new GameObject("ScenesManager").AddComponent<BFScenesManager>();
			manager.guiManager = new GameObject("UI Root").AddComponent<dfGUIManager>();
		});
		Application.LoadLevel("Panels");
		Host.Frame();
		// The manager was not destroyed on waking and is the shared instance.
		Assert.True(manager);
		Assert.Same(manager, BFScenesManager.SharedInstance);
	}
}
