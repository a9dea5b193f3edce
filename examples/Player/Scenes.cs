using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The game's scenes and prefabs, built in code as the scene files would hold them: objects,
/// components, the references between them and the event bindings.
/// </summary>
public static class Scenes {
	/// <summary>Root objects of the loaded scene, where commands look objects up.</summary>
	public static List<GameObject> Roots = new List<GameObject>();
	/// <summary>Panels outside the scenes manager's stack that the screen shows when active.</summary>
	public static List<dfControl> Fixed = new List<dfControl>();
	/// <summary>
	/// Set only by BuildMainMapScene, so they stay null until MainMapScene has been built. Commands
	/// reach the map, its scroll panel and the board through them.
	/// </summary>
	public static BFScenesManager Manager;
	public static dfControl Map;
	public static BFCustomScrollPanel MapScroll;
	public static PZBoardController Board;

	/// <summary>
	/// Transform of the current scene's dfGUIManager, set by Gui. The download panel and every
	/// Managed panel are parented to it, so Gui must run first in each scene builder.
	/// </summary>
	static Transform ui;
	/// <summary>
	/// Placeholder atlas that AtlasPrefab returns. Sprite, Button, PowerUp and the level nodes copy
	/// it into each control as it is built, so controls built before AtlasPrefab runs get whatever
	/// atlas this field held at that moment.
	/// </summary>
	static dfAtlas atlas;
	/// <summary>
	/// Number of consecutive LevelN.txt files found by Setup. RegionPrefab reads it to decide which
	/// slots get a node and where the end-of-world button goes.
	/// </summary>
	static int shippedLevels;
	/// <summary>
	/// First level of each map region, plus one bound past the last. Region r covers levels
	/// regionFirst[r-1] to regionFirst[r]-1: region 1 is levels 1 to 16 and region 7 is levels 95
	/// to 105. Its 8 entries give the 7 regions that BuildPrefabs builds.
	/// </summary>
	static readonly int[] regionFirst = { 1, 17, 36, 49, 62, 78, 95, 106 };

	/// <summary>
	/// Walks up from the executable's folder and returns the first ancestor that contains an Assets
	/// folder. If no ancestor has one, it falls back to the current directory. The stub data and
	/// the Resources path are both resolved from here.
	/// </summary>
	public static string RepoRoot {
		get {
			for (string d = AppContext.BaseDirectory; d != null; d = Path.GetDirectoryName(d))
				if (Directory.Exists(Path.Combine(d, "Assets"))) return d;
			return Directory.GetCurrentDirectory();
		}
	}

	/// <summary>
	/// Sets the engine stand-in up for a fresh start of the game on a data folder, as a new process:
	/// no objects, the scripts' static state cleared, the scene builders registered. The stand-ins'
	/// data files default to those in stubs/; cloudData: a file of cloud slots put in the data folder
	/// as the cloud stand-in's.
	/// </summary>
	public static void Setup(string dataPath, string facebookData = null, string billingData = null, string cloudData = null) {
		// Runs first, so that no singleton or event handler left by an earlier run survives into
		// the new one.
		ClearStatics();
		FB.DataFile = facebookData ?? Path.Combine(RepoRoot, "stubs", "Facebook", "facebook.json");
		Unibiller.CatalogueFile = billingData ?? Path.Combine(RepoRoot, "stubs", "Unibill", "catalogue.json");
		Host.Reset();
		Host.DataPath = dataPath;
		// The cloud slot file is copied into the data folder under the name GPGManager expects,
		// replacing any existing copy. DataPath must be set before this line, because it names the
		// destination.
		if (cloudData != null) File.Copy(cloudData, Path.Combine(Host.DataPath, GPGManager.CloudFileName), true);
		Host.ResourcesPath = Path.Combine(RepoRoot, "Assets", "Resources");
		Roots.Clear();
		Fixed.Clear();
		while (File.Exists(Path.Combine(Host.ResourcesPath, "Levels", "Level" + (shippedLevels + 1) + ".txt"))) shippedLevels++;
		// The builders run only when a scene of that name is loaded, for example by Start. Each
		// builder resets Roots and Fixed before it adds its own objects.
		Host.RegisterScene("DownloadScene", BuildDownloadScene);
		Host.RegisterScene("MainMapScene", BuildMainMapScene);
	}

	/// <summary>Loads DownloadScene and runs until the map has settled.</summary>
	public static void Start() {
		Application.LoadLevel("DownloadScene");
		Host.Run(1f);
	}

	// Static singletons and static events of the scripts, as a new process has them.
	static void ClearStatics() {
		// Generic type definitions are skipped because their static fields cannot be set. The one
		// closed singleton type the scripts rely on is added by hand, since GetTypes does not list
		// constructed generic types.
		var types = typeof(BFPlayer).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition).ToList();
		types.Add(typeof(BFSingleton<PZGameDataSaver>));
		// A static field is cleared only when it is writable (not readonly or const) and matches
		// one of three cases. It is a delegate (a static event's backing field), or it has its
		// declaring type's own type (a singleton instance), or it has the type of a generic type's
		// first argument. For BFSingleton<PZGameDataSaver>, a static field of type PZGameDataSaver
		// becomes null. All other statics keep their values.
		foreach (Type t in types)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsInitOnly && !f.IsLiteral && (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.FieldType == t
					|| (t.IsGenericType && f.FieldType == t.GetGenericArguments()[0])))
					f.SetValue(null, null);
	}

	#region Building blocks
	/// <summary>
	/// Records the object in Roots, which is where commands look objects up. Objects made with Add
	/// or Prefab are not recorded here.
	/// </summary>
	static GameObject Root(string name) {
		var go = new GameObject(name);
		Roots.Add(go);
		return go;
	}

	/// <summary>
	/// Creates a new child GameObject under parent's transform and returns the single component
	/// added to it.
	/// </summary>
	static T Add<T>(Component parent, string name) where T : Component {
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Positions the control relative to its parent; the coordinates throughout are on a 720 by
	/// 1280 screen.
	/// </summary>
	static T Ctl<T>(Component parent, string name, float x, float y, float w, float h) where T : dfControl {
		T c = Add<T>(parent, name);
		c.RelativePosition = new Vector3(x, y, 0);
		c.Size = new Vector2(w, h);
		return c;
	}

	/// <summary>
	/// Width and height default to 400 by 40 when not given.
	/// </summary>
	static dfLabel Label(Component parent, string name, string text, float x, float y, float w = 400, float h = 40) {
		dfLabel l = Ctl<dfLabel>(parent, name, x, y, w, h);
		l.Text = text;
		return l;
	}

	static dfSprite Sprite(Component parent, string name, string sprite, float x, float y, float w = 60, float h = 60) {
		dfSprite s = Ctl<dfSprite>(parent, name, x, y, w, h);
		s.Atlas = atlas;
		s.SpriteName = sprite;
		return s;
	}

	/// <summary>A button whose click runs target's method, through an event binding.</summary>
	static dfButton Button(Component parent, string name, string text, Component target, string method, float x, float y, float w = 200, float h = 70) {
		dfButton b = Ctl<dfButton>(parent, name, x, y, w, h);
		b.Text = text;
		b.Atlas = atlas;
		b.BackgroundSprite = "button";
		if (target != null) Bind(b, "Click", target, method);
		return b;
	}

	static dfCheckbox Checkbox(Component parent, string name, float x, float y) {
		return Ctl<dfCheckbox>(parent, name, x, y, 60, 60);
	}

	/// <summary>
	/// The event and the method are matched by name only, so a misspelled name fails at run time
	/// rather than at build. Sources can be controls, tweens or checkboxes.
	/// </summary>
	static void Bind(Component source, string eventName, Component target, string method) {
		var b = source.gameObject.AddComponent<dfEventBinding>();
		b.Source = source;
		b.EventName = eventName;
		b.Target = target;
		b.MethodName = method;
	}

	/// <summary>
	/// The binding sits on the target control and copies source's named property into
	/// targetProperty, which defaults to Text. The level start panel passes IsVisible instead, to
	/// show or hide its stars.
	/// </summary>
	static void Show(Component source, string property, dfControl target, string targetProperty = "Text") {
		var b = target.gameObject.AddComponent<PropertyBinding>();
		b.source = source;
		b.property = property;
		b.target = target;
		b.targetProperty = targetProperty;
	}

	/// <summary>
	/// Adds the tween to the component's own GameObject. The delay pushes back the tween's start
	/// without changing its length.
	/// </summary>
	static T Tween<T, V>(Component on, V from, V to, float length, float delay = 0) where T : dfTweenComponent<V> {
		T t = on.gameObject.AddComponent<T>();
		t.StartValue = from;
		t.EndValue = to;
		t.Length = length;
		t.StartDelay = delay;
		return t;
	}

	static dfTweenVector3 Move(Component on, Vector3 from, Vector3 to, float length, float delay = 0) {
		return Tween<dfTweenVector3, Vector3>(on, from, to, length, delay);
	}

	/// <summary>Enter, stay, leave: the group completes when the leave tween ends.</summary>
	static dfTweenGroup InAndOut(dfControl panel, float stay) {
		// The off position is 1280 below the resting place, one full screen height.
		Vector3 at = panel.RelativePosition, off = at + new Vector3(0, 1280, 0);
		var g = panel.gameObject.AddComponent<dfTweenGroup>();
		g.Tweens.Add(Move(panel, off, at, 0.3f));
		// The leave tween begins once the enter tween ends and the stay has passed, at 0.3 + stay.
		// For PreGameOver's stay of 16, the leave starts at 16.3 and ends at 16.6.
		g.Tweens.Add(Move(panel, at, off, 0.3f, 0.3f + stay));
		return g;
	}

	/// <summary>A panel of the scenes manager's stack, top-level so that its ZOrder is the manager's.</summary>
	static dfPanel Managed(string name, bool popup, bool tweens = true, float w = 640, float h = 800) {
		// Centres the panel on the 720 by 1280 screen. The default 640 by 800 panel lands at (40,
		// 240); a 640 by 300 panel lands at (40, 490).
		dfPanel p = Ctl<dfPanel>(ui.GetComponent<dfGUIManager>(), name, (720 - w) / 2, (1280 - h) / 2, w, h);
		BFManagedControl m = p.gameObject.AddComponent<BFManagedControl>();
		m.Name = name;
		m.IsPopup = popup;
		// Only popups that ask for tweens get the manager's slide-in and slide-out pair. Callers
		// that pass false either need no motion or attach tweens to their own controller, as
		// PowerUpPanel and the PreGame panels do.
		if (popup && tweens) {
			Vector3 at = p.RelativePosition, below = at + new Vector3(0, 1280, 0);
			m.introTween = Move(p, below, at, 0.3f);
			m.closeTween = Move(p, at, below, 0.3f);
			// The close tween's end tells the managed control it can finish closing. Without this
			// binding, a closing popup would slide away but never report its close.
			Bind(m.closeTween, "TweenCompleted", m, "CloseTweenEnded");
		}
		// Every managed panel starts hidden; showing it is left to the scenes manager.
		p.gameObject.SetActive(false);
		return p;
	}

	static dfButton CloseButton(dfPanel panel) {
		// Placed 80 from the panel's right edge: on a 640-wide panel it sits at x 560 and spans to
		// 630. It calls ClosePanel on the panel's BFManagedControl, so the panel must come from
		// Managed.
		return Button(panel, "Close", "X", panel.GetComponent<BFManagedControl>(), "ClosePanel", panel.Width - 80, 10, 70, 70);
	}

	/// <summary>A prefab template: built while inactive so that its scripts get no messages.</summary>
	static GameObject Prefab(string path, Func<GameObject, Component> build) {
		// The template is named after the last segment of its path and is not added to Roots. The
		// caller's build callback runs while the template is inactive.
		var go = new GameObject(Path.GetFileName(path));
		go.SetActive(false);
		build(go);
		// Host keeps the template under its path. The template is reactivated only after
		// registration, so callers get an active object back.
		Host.RegisterPrefab(path, go);
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// The clip carries a name only. Sound effects also get BFSFXAudioSource, and nothing plays on
	/// awake.
	/// </summary>
	static AudioSource Sound(Component parent, string name, bool sfx = true) {
		AudioSource a = Add<AudioSource>(parent, name);
		a.playOnAwake = false;
		a.clip = new AudioClip { name = name };
		if (sfx) a.gameObject.AddComponent<BFSFXAudioSource>();
		return a;
	}

	static Camera Camera() {
		Camera c = Root("Main Camera").AddComponent<Camera>();
		// Places the camera 10 units back along z.
		c.transform.position = new Vector3(0, 0, -10);
		c.gameObject.AddComponent<BFCamera>();
		return c;
	}

	static dfGUIManager Gui(Camera camera) {
		dfGUIManager m = Root("UI Root").AddComponent<dfGUIManager>();
		m.RenderCamera = camera;
		// Setting ui here is what lets the later builders reach this scene's GUI manager.
		ui = m.transform;
		return m;
	}
	#endregion

	#region DownloadScene
	/// <summary>
	/// A bare scene: a camera, the GUI manager and one full-screen panel driven by
	/// PZDownloadingController.
	/// </summary>
	public static void BuildDownloadScene() {
		Roots.Clear();
		Fixed.Clear();
		Gui(Camera());
		dfPanel p = Ctl<dfPanel>(ui.GetComponent<dfGUIManager>(), "Downloading", 0, 0, 720, 1280);
		// The background's art comes from its bundle (the copy in Resources), fitted to the screen's width.
		dfTextureSprite background = Ctl<dfTextureSprite>(p, "Background", 0, 0, 360, 640);
		// The texture is not set here; BFDFTextureLoadingBundle loads it by asset name.
		background.gameObject.AddComponent<BFDFTextureLoadingBundle>().assetName = "DownloadingBackground";
		background.gameObject.AddComponent<BFTextureSpriteAutoAdjust>().adjustToControl = p;
		PZDownloadingController d = p.gameObject.AddComponent<PZDownloadingController>();
		d.progressBar = Ctl<dfProgressBar>(p, "Progress", 110, 900, 500, 40);
		Label(p, "Text", "Downloading...", 160, 840);
		// The panel is not managed by a scenes manager, so it is listed in Fixed for the screen to
		// show.
		Fixed.Add(p);
	}
	#endregion

	#region MainMapScene
	public static void BuildMainMapScene() {
		Roots.Clear();
		Fixed.Clear();
		// The scenes manager wakes first: every managed control asks it for the layout offsets.
		GameObject sm = Root("ScenesManager");
		Manager = sm.AddComponent<BFScenesManager>();
		GameObject store = Root("BFStore");
		BFStore bfStore = store.AddComponent<BFStore>();
		store.AddComponent<PZStoreDelegate>().Store = bfStore;
		GameObject startup = Root("Startup");
		Manager.icloudDelegate = startup.AddComponent<BFiCloudDelegate>();
		startup.AddComponent<BFNotificationsManager>();
		startup.AddComponent<PZGeneralStartup>();
		Camera camera = Camera();
		camera.gameObject.AddComponent<FPSDisplay>();
		// Gui must run before Hud, the Base panel and every Managed panel, because all of them
		// parent to Manager.guiManager or to ui.
		Manager.guiManager = Gui(camera);
		// atlas is assigned before BuildPrefabs and before any panel, because Sprite, Button and
		// the level nodes copy it while they are built.
		atlas = AtlasPrefab();
		BuildPrefabs();

		dfPanel hud = Hud();
		// Base is the manager's base control. The map and the bottom bar are its children, not
		// top-level like the popups.
		dfPanel bas = Ctl<dfPanel>(Manager.guiManager, "Base", 0, 0, 720, 1280);
		Manager.BaseControl = bas;
		Map = MapPanel(bas);
		Fixed.Add(BottomPanel(bas));
		// Map comes first in the managed list; the remaining panels follow in the order they are
		// added.
		var managed = new List<dfControl> { Map };
		managed.Add(LevelStart());
		managed.Add(Gameplay());
		managed.Add(LevelComplete());
		managed.Add(LevelFailed());
		managed.Add(Pause());
		managed.Add(Offer());
		managed.Add(PowerUpPanel());
		managed.Add(PreGameOver());
		managed.Add(PreGameWin());
		managed.Add(PreGameStart());
		managed.Add(Announcement());
		managed.Add(Store());
		managed.Add(CloudOverwrite());
		managed.Add(Settings());
		managed.Add(Requests());
		managed.Add(CloudConfirmation());
		managed.Add(EnergyRefill());
		managed.Add(Notification());
		managed.Add(FBMessage());
		// GameplayBoard looks the Gameplay panel up in this array, so the array must be set before
		// that call.
		Manager.ManagedControls = managed.ToArray();
		Manager.MessagePopup = MessagePopup();
		Manager.ConfirmationPopup = ConfirmationPopup();
		// The overlay starts inactive; the scenes manager is left to show it.
		Manager.Overlay = Ctl<dfPanel>(Manager.guiManager, "Overlay", 0, 0, 720, 1280);
		Manager.Overlay.gameObject.SetActive(false);
		dfPanel loading = Ctl<dfPanel>(Manager.guiManager, "LoadingPopup", 0, 0, 720, 1280);
		loading.gameObject.AddComponent<PZLoadingPopup>().spiner = Sprite(loading, "Spinner", "spinner", 330, 610);
		Label(loading, "Text", "Loading...", 260, 700, 200);
		Manager.LoadingPopup = loading;
		Fixed.Add(hud);
		Fixed.Add(loading);
		// Must run last in the scene build. It needs Manager.ManagedControls, the atlas and
		// Manager.GameplayBoard's owner to exist already.
		GameplayBoard();
	}

	// The sprite names the panels draw, loaded from Resources by an atlas loader like the art bundles.
	static dfAtlas AtlasPrefab() {
		// Together with 31 popsicle icons and 6 power-up icons, these 18 names give the template
		// 55 items. Each item is a 64 by 64 region at the origin.
		string[] names = { "button", "node", "node_locked", "star_node_0", "star_node_1", "star_node_2", "star_node_3", "icon_tough", "icon_donut",
			"btn_circle_grey", "btn_circle_pink", "btn_circle_pink_down", "btn_circle_yellow", "btn_circle_yellow_down", "spinner", "coin", "check", "star" };
		var items = names.Concat(Enumerable.Range(1, 31).Select(i => "icon_popsicle_" + i)).Concat(Enumerable.Range(1, 6).Select(i => "icon_powerup_" + i));
		GameObject art = Prefab("GameAtlas_SD", go => {
			dfAtlas a = go.AddComponent<dfAtlas>();
			a.Items = items.Select(n => new dfAtlas.ItemInfo { name = n, region = new Rect(0, 0, 64, 64) }).ToList();
			return a;
		});
		// The HD path is registered to the same template object as the SD path, so either name
		// resolves to the same items.
		Host.RegisterPrefab("GameAtlas_HD", art);
		dfAtlas placeholder = Root("Atlas").AddComponent<dfAtlas>();
		// The scene's atlas is an empty placeholder. Its loader is given the asset name and the
		// placeholder as the atlas to replace, and controls hold a reference to the placeholder.
		BFAtlasLoadingBundle loader = placeholder.gameObject.AddComponent<BFAtlasLoadingBundle>();
		loader.assetName = "GameAtlas";
		loader.ReplacedAtlas = placeholder;
		return placeholder;
	}

	static dfPanel Hud() {
		dfPanel p = Ctl<dfPanel>(Manager.guiManager, "HUD", 0, 0, 720, 100);
		PZHUDController h = p.gameObject.AddComponent<PZHUDController>();
		// Each HUD figure is a label bound to the controller's property, which PropertyBinding
		// copies into the label's text.
		Show(h, "Energy", Label(p, "Energy", "", 20, 20, 60));
		Show(h, "EnergyTimeLeft", Label(p, "Timer", "", 90, 20, 120));
		Button(p, "BuyEnergy", "+", h, "BuyEnergy", 220, 15, 60, 60);
		Show(h, "Coins", Label(p, "Coins", "", 450, 20, 120));
		Button(p, "BuyCoins", "+", h, "BuyCoins", 580, 15, 60, 60);
		PZBundleVersionLabel v = Label(p, "Version", "", 20, 70, 200, 20).gameObject.AddComponent<PZBundleVersionLabel>();
		return p;
	}

	static dfPanel MapPanel(dfPanel bas) {
		dfPanel p = Ctl<dfPanel>(bas, "Map", 0, 0, 720, 1280);
		BFManagedControl m = p.gameObject.AddComponent<BFManagedControl>();
		m.Name = "Map";
		// Of the managed controls, only the map is marked visible from the start.
		m.StartsVisible = true;
		PZMapController map = p.gameObject.AddComponent<PZMapController>();
		p.gameObject.AddComponent<AudioSource>().playOnAwake = false;
		// The map's own audio source is marked as a music source.
		p.gameObject.AddComponent<BFMusicAudioSource>();
		MapScroll = Ctl<BFCustomScrollPanel>(p, "ScrollPanel", 0, 0, 720, 1280);
		MapScroll.AutoLayout = true;
		map.ScrollPanel = MapScroll;
		PZMapScrollerController scroller = MapScroll.gameObject.AddComponent<PZMapScrollerController>();
		scroller.guiManager = Manager.guiManager;
		// The unlock effect is a registered prefab holding only a particle system.
		scroller.fxNodeUnlock = Prefab("FX/NodeUnlock", go => go.AddComponent<ParticleSystem>());
		dfPanel loading = Ctl<dfPanel>(p, "LoadingRegions", 0, 0, 720, 100);
		Label(loading, "Text", "Loading...", 260, 30, 200);
		// The regions' loading strip carries one 0.3-second position tween with no start or end
		// values set here.
		loading.gameObject.AddComponent<dfTweenVector3>().Length = 0.3f;
		scroller.loadingPanel = loading;
		return p;
	}

	static dfPanel BottomPanel(dfPanel bas) {
		// The bar runs from y 1160 to 1280, the bottom of the screen.
		dfPanel p = Ctl<dfPanel>(bas, "BottomPanel", 0, 1160, 720, 120);
		p.gameObject.AddComponent<PZPanelBottomController>();
		// Calls OpenRequests on the scenes manager. The badge and the count sit at the same corner
		// of the button.
		dfButton requests = Button(p, "Requests", "Requests", Manager, "OpenRequests", 20, 20, 180, 80);
		PZRequestsCounter counter = requests.gameObject.AddComponent<PZRequestsCounter>();
		counter.badgeSprite = Sprite(requests, "Badge", "badge", 150, -10, 40, 40);
		counter.theLabel = Label(requests, "Count", "", 150, -10, 40, 40);
		dfPanel menu = Ctl<dfPanel>(p, "MainMenu", 520, 0, 200, 120);
		PZMainMenuController mc = menu.gameObject.AddComponent<PZMainMenuController>();
		Button(menu, "Menu", "Menu", mc, "ToggleMenu", 20, 20, 160, 80);
		mc.openMenuTweenGroup = menu.gameObject.AddComponent<dfTweenGroup>();
		mc.closeMenuTweenGroup = menu.gameObject.AddComponent<dfTweenGroup>();
		string[] items = { "Settings", "Store", "Offer" };
		for (int i = 0; i < items.Length; i++) {
			// Closed, the items wait below the screen's edge.
			dfButton b = Button(menu, items[i], items[i], Manager, "Open" + items[i], 20, 130, 160, 70);
			// Items rise 90 per step from y 130 in the 120-high menu. Settings shows at 40, Store
			// at -50 and Offer at -140, above the bar.
			Vector3 hidden = b.RelativePosition, shown = hidden - new Vector3(0, 90 * (i + 1), 0);
			mc.openMenuTweenGroup.Tweens.Add(Move(b, hidden, shown, 0.3f));
			mc.closeMenuTweenGroup.Tweens.Add(Move(b, shown, hidden, 0.3f));
		}
		return p;
	}

	static dfPanel LevelStart() {
		dfPanel p = Managed("Level Start", true);
		PZLevelStartController c = p.gameObject.AddComponent<PZLevelStartController>();
		Show(c, "LevelString", Label(p, "Title", "", 200, 30));
		// Stars sit at x 230, 310 and 390. Their IsVisible follows the controller's IsStar1Visible
		// to IsStar3Visible.
		for (int i = 1; i <= 3; i++) Show(c, "IsStar" + i + "Visible", Sprite(p, "Star" + i, "star", 150 + i * 80, 100), "IsVisible");
		Targets(p, out c.target1Sprite, out c.target2Sprite, out c.target3Sprite, out c.count1Label, out c.count2Label, out c.count3Label);
		c.movesLabel = Label(p, "Moves", "", 120, 420);
		Button(p, "Play", "Play", c, "EnterGameplay", 220, 650);
		CloseButton(p);
		return p;
	}

	/// <summary>
	/// Shared by LevelStart, LevelComplete and LevelFailed, so all three controllers get the same
	/// target layout. Three icons sit 125 apart at x 198, 323 and 448, with a count label under
	/// each.
	/// </summary>
	static void Targets(dfPanel p, out dfSprite s1, out dfSprite s2, out dfSprite s3, out dfLabel c1, out dfLabel c2, out dfLabel c3) {
		dfPanel t = Ctl<dfPanel>(p, "Targets", 0, 200, p.Width, 200);
		s1 = Sprite(t, "Target1", "", 198, 28); s2 = Sprite(t, "Target2", "", 323, 28); s3 = Sprite(t, "Target3", "", 448, 28);
		c1 = Label(t, "Count1", "", 198, 120, 100); c2 = Label(t, "Count2", "", 323, 120, 100); c3 = Label(t, "Count3", "", 448, 120, 100);
	}

	static dfPanel Gameplay() {
		// A full-screen, non-popup panel with no tweens. GameplayBoard later adds the level's
		// labels, stars, bosses and power-ups to it.
		dfPanel p = Managed("Gameplay", false, false, 720, 1280);
		Button(p, "Pause", "Pause", Manager, "OpenPause", 600, 1180, 100, 80);
		return p;
	}

	static dfPanel LevelComplete() {
		dfPanel p = Managed("Level Complete", true);
		PZLevelCompleteController c = p.gameObject.AddComponent<PZLevelCompleteController>();
		// Binds to the introTween that Managed made. That tween exists only because this panel is
		// a popup with tweens left on.
		Bind(p.GetComponent<BFManagedControl>().introTween, "TweenCompleted", c, "IntroTweenEnded");
		c.titleLabel = Label(p, "Title", "", 200, 30);
		c.pointsLabel = Label(p, "Points", "", 200, 450);
		// The highscore badge and full stars grow from 1 by 1 to their built size when they
		// appear.
		c.highscoreSprite = Grow(Sprite(p, "Highscore", "highscore", 420, 440, 120, 60));
		c.star1Sprite = Sprite(p, "Star1Empty", "", 160, 100); c.star1fullSprite = Grow(Sprite(p, "Star1", "star", 160, 100, 80, 80));
		c.star2Sprite = Sprite(p, "Star2Empty", "", 280, 100); c.star2fullSprite = Grow(Sprite(p, "Star2", "star", 280, 100, 80, 80));
		c.star3Sprite = Sprite(p, "Star3Empty", "", 400, 100); c.star3fullSprite = Grow(Sprite(p, "Star3", "star", 400, 100, 80, 80));
		Targets(p, out c.target1Sprite, out c.target2Sprite, out c.target3Sprite, out c.count1Label, out c.count2Label, out c.count3Label);
		Button(p, "Replay", "Replay", c, "Replay", 80, 650);
		Button(p, "Next", "Next", c, "NextLevel", 360, 650);
		return p;
	}

	static dfSprite Grow(dfSprite s) {
		// Reads s.Size after Ctl has set it, so an 80 by 80 star tweens from (1, 1) to (80, 80) in
		// 0.3 seconds.
		Tween<dfTweenVector2, Vector2>(s, new Vector2(1, 1), s.Size, 0.3f);
		return s;
	}

	static dfPanel LevelFailed() {
		dfPanel p = Managed("Level Failed", true);
		PZLevelFailedController c = p.gameObject.AddComponent<PZLevelFailedController>();
		c.titleLabel = Label(p, "Title", "", 200, 30);
		Label(p, "Text", "Level failed", 200, 100);
		Targets(p, out c.target1Sprite, out c.target2Sprite, out c.target3Sprite, out c.count1Label, out c.count2Label, out c.count3Label);
		Button(p, "Replay", "Replay", c, "Replay", 220, 650);
		CloseButton(p);
		return p;
	}

	// No tweens: the pause stops game time, which tweens run on.
	static dfPanel Pause() {
		dfPanel p = Managed("Pause", true, false);
		PZPausePopup c = p.gameObject.AddComponent<PZPausePopup>();
		Label(p, "Title", "Paused", 240, 30);
		Button(p, "Continue", "Continue", c, "Continue", 220, 200);
		Button(p, "Restart", "Restart", c, "Restart", 220, 350);
		Button(p, "Quit", "Quit", c, "Quit", 220, 500);
		return p;
	}

	static dfPanel Offer() {
		// A popup with the manager's slide tweens. Its buy button calls PurchaseOffer on the offer
		// controller.
		dfPanel p = Managed("Offer", true);
		PZOfferPopup c = p.gameObject.AddComponent<PZOfferPopup>();
		Label(p, "Title", "Special offer", 200, 30);
		Label(p, "Text", "3 power-ups and 5 energy for 80 coins", 60, 200, 520);
		Button(p, "Buy", "80", c, "PurchaseOffer", 220, 600);
		CloseButton(p);
		return p;
	}

	static dfPanel PowerUpPanel() {
		dfPanel p = Managed("PowerUpPanel", true, false, 640, 500);
		PZPowerUpPanelController c = p.gameObject.AddComponent<PZPowerUpPanelController>();
		// PowerUpPanel asks Managed for no tweens and gives its controller its own pair instead.
		// Closing therefore ends in the controller's TweenCloseFinished rather than the manager's
		// CloseTweenEnded.
		Vector3 at = p.RelativePosition, below = at + new Vector3(0, 1280, 0);
		c.tween = Move(p, below, at, 0.3f);
		c.tweenClose = Move(p, at, below, 0.3f);
		Bind(c.tweenClose, "TweenCompleted", c, "TweenCloseFinished");
		c.powerUpIcon = Sprite(p, "Icon", "", 40, 40);
		c.effectLabel = Label(p, "Effect", "", 120, 40, 480);
		c.effectStatus = Label(p, "Status", "", 120, 120, 480);
		Show(c, "EffectCount", Label(p, "Count", "", 40, 120, 60));
		Show(c, "Coins", Label(p, "Coins", "", 440, 200, 160));
		c.buyBtn = Button(p, "Buy", "", c, "BtnPressed", 220, 300);
		c.coinsIcon = Sprite(c.buyBtn, "CoinIcon", "coin", 10, 5);
		c.priceLabel = Label(c.buyBtn, "Price", "", 80, 15, 100);
		// Dismiss starts the close tween rather than closing the panel at once.
		c.dismissBtn = Button(p, "Dismiss", "Close", c, "TweenClose", 220, 400);
		return p;
	}

	static dfPanel PreGameOver() {
		dfPanel p = Managed("PreGameOver", true, false);
		PZPreGameOverPopup c = p.gameObject.AddComponent<PZPreGameOverPopup>();
		// The popup comes in, waits 16 seconds and leaves on its own. The group's completion and
		// the X button both call FinishedTween.
		c.tween = InAndOut(p, 16f);
		Bind(c.tween, "TweenCompleted", c, "FinishedTween");
		Label(p, "Title", "Out of moves!", 200, 30);
		c.counterLabel = Label(p, "Counter", "", 300, 200, 100);
		c.radialSprite = Ctl<dfRadialSprite>(p, "Timer", 270, 180, 100, 100);
		c.button = Button(p, "Buy", "", c, "BuyMoves", 170, 450, 300);
		Button(p, "BuyCoins", "+", c, "BuyCoins", 500, 30, 60, 60);
		Button(p, "Close", "X", c, "FinishedTween", p.Width - 80, 10, 70, 70);
		return p;
	}

	static dfPanel PreGameWin() {
		dfPanel p = Managed("PreGameWin", true, false, 640, 300);
		PZPreGameWinPopup c = p.gameObject.AddComponent<PZPreGameWinPopup>();
		// Only a leaving tween: the panel stays 1.5 seconds, then moves 1280 below over 0.3
		// seconds and calls FinishedTween.
		c.tween = Move(p, p.RelativePosition, p.RelativePosition + new Vector3(0, 1280, 0), 0.3f, 1.5f);
		Bind(c.tween, "TweenCompleted", c, "FinishedTween");
		Label(p, "Text", "Level cleared!", 200, 120);
		return p;
	}

	static dfPanel PreGameStart() {
		dfPanel p = Managed("PreGameStart", true, false, 640, 300);
		PZPreGameStartPopup c = p.gameObject.AddComponent<PZPreGameStartPopup>();
		// In, 3 seconds on screen, out: the leave starts at 3.3 seconds and the group ends at 3.6.
		c.tween = InAndOut(p, 3f);
		Bind(c.tween, "TweenCompleted", c, "FinishedTween");
		c.label = Label(p, "Text", "", 40, 120, 560);
		return p;
	}

	static dfPanel Announcement() {
		dfPanel p = Managed("Announcement", false, false, 640, 200);
		PZAnnouncementPopup c = p.gameObject.AddComponent<PZAnnouncementPopup>();
		c.label = Label(p, "Text", "", 40, 80, 560);
		// The announcement grows from 320 by 100 to its 640 by 200 size over 1.2 seconds, then
		// calls FinishedTween.
		c.tween = Tween<dfTweenVector2, Vector2>(p, new Vector2(320, 100), p.Size, 1.2f);
		Bind(c.tween, "TweenCompleted", c, "FinishedTween");
		return p;
	}

	static dfPanel Store() {
		dfPanel p = Managed("Store", true, true, 640, 1000);
		Label(p, "Title", "Store", 260, 30);
		string[] products = { "starter", "value", "veteran", "elite", "best" };
		for (int i = 0; i < products.Length; i++) {
			// Each cell is named with its first letter capitalised, for example Starter, and
			// stacked 150 apart from y 120. The last cell starts at 720 and ends at 850, inside
			// the 1000-high panel.
			dfPanel cell = Ctl<dfPanel>(p, char.ToUpper(products[i][0]) + products[i].Substring(1), 20, 120 + i * 150, 600, 130);
			BFStoreProductCell c = cell.gameObject.AddComponent<BFStoreProductCell>();
			// The product id is a fixed prefix plus the lowercase product name; the cell's title
			// and price come from bindings to the cell.
			c.ProductId = "com.evvoto.puzzlepop." + products[i];
			Show(c, "Title", Label(cell, "Title", "", 20, 20, 360));
			Show(c, "Price", Label(cell, "Price", "", 20, 70, 200));
			Button(cell, "Buy", "Buy", c, "PurchaseProduct", 400, 30);
		}
		CloseButton(p);
		return p;
	}

	static dfPanel CloudOverwrite() {
		dfPanel p = Managed("CloudOverwrite", true);
		Label(p, "Text", "Save your progress in the cloud automatically?", 40, 200, 560);
		Button(p, "Enable", "Enable", Manager, "EnableAutoSave", 220, 500);
		CloseButton(p);
		return p;
	}

	static dfPanel Settings() {
		dfPanel p = Managed("Settings", true);
		SettingsSwitches s = p.gameObject.AddComponent<SettingsSwitches>();
		Label(p, "Title", "Settings", 240, 30);
		s.sound = Checkbox(p, "Sound", 400, 150); Label(p, "SoundText", "Sound", 100, 160, 250);
		s.music = Checkbox(p, "Music", 400, 250); Label(p, "MusicText", "Music", 100, 260, 250);
		s.notifications = Checkbox(p, "Notifications", 400, 350); Label(p, "NotificationsText", "Notifications", 100, 360, 250);
		// Each switch reports its own change to the matching SettingsSwitches method.
		Bind(s.sound, "CheckChanged", s, "SoundChanged");
		Bind(s.music, "CheckChanged", s, "MusicChanged");
		Bind(s.notifications, "CheckChanged", s, "NotificationsChanged");
		Button(p, "Cloud", "Cloud save", Manager, "OpenCloudOverwrite", 220, 500);
		CloseButton(p);
		return p;
	}

	static dfPanel Requests() {
		// The request list is a scroll panel with AutoLayout on.
		dfPanel p = Managed("Requests", true, true, 640, 1000);
		PZRequestsController c = p.gameObject.AddComponent<PZRequestsController>();
		Label(p, "Title", "Requests", 240, 30);
		c.selectAllCheckbox = Checkbox(p, "SelectAll", 40, 100);
		// Select-all answers the click on it; the cells' boxes answer theirs (RequestCellPanel).
		Bind(c.selectAllCheckbox, "Click", c, "HandleCheckboxChanged");
		Label(p, "SelectAllText", "Select all", 120, 110, 250);
		c.panel = Ctl<dfScrollPanel>(p, "List", 20, 180, 600, 650);
		c.panel.AutoLayout = true;
		c.noRequestsLabel = Label(p, "NoRequests", "No requests", 200, 400);
		Button(p, "Accept", "Accept", c, "HandleAcceptAll", 220, 880);
		CloseButton(p);
		return p;
	}

	static dfPanel CloudConfirmation() {
		dfPanel p = Managed("Cloud Confirmation", true);
		// The two buttons call the popup's UseCloud or UseLocal; the popup has no close button.
		BFCloudConfirmationPopup c = p.gameObject.AddComponent<BFCloudConfirmationPopup>();
		Label(p, "Text", "The cloud holds other progress. Which one do you keep?", 40, 200, 560);
		Button(p, "Cloud", "Cloud", c, "UseCloud", 80, 500);
		Button(p, "Local", "This device", c, "UseLocal", 360, 500);
		return p;
	}

	static dfPanel EnergyRefill() {
		dfPanel p = Managed("Energy Refill", true);
		PZEnergyRefillController c = p.gameObject.AddComponent<PZEnergyRefillController>();
		Label(p, "Title", "Energy", 240, 30);
		Show(c, "Energy", Label(p, "Energy", "", 100, 150, 100));
		Show(c, "EnergyTimeLeft", Label(p, "Timer", "", 250, 150, 200));
		Show(c, "Coins", Label(p, "Coins", "", 450, 150, 150));
		// The cost label is a child of the refill button, so it moves with the button.
		c.buyBtn = Button(p, "Buy", "Refill", c, "PurchaseEnergy", 60, 400);
		c.costLabel = Label(c.buyBtn, "Cost", "", 120, 15, 70);
		c.askBtn = Button(p, "Ask", "Ask friends", c, "AskEnergy", 360, 400);
		Button(p, "BuyCoins", "+", c, "BuyCoins", 500, 600, 60, 60);
		CloseButton(p);
		return p;
	}

	// It leaves by itself: the intro's end starts the leave tween (delayed by OpenNotification),
	// whose end closes it.
	static dfPanel Notification() {
		dfPanel p = Managed("Notification", true, true, 640, 300);
		BFManagedControl m = p.GetComponent<BFManagedControl>();
		PZNotificationController c = p.gameObject.AddComponent<PZNotificationController>();
		c.titleLabel = Label(p, "Title", "", 40, 30, 560);
		c.bodyLabel = Label(p, "Body", "", 40, 120, 560);
		c.checkmark = Sprite(p, "Check", "check", 560, 30);
		// The leave tween is the manager's close tween, so its end still runs CloseTweenEnded
		// through the binding made in Managed.
		c.leaveTween = m.closeTween;
		Bind(m.introTween, "TweenCompleted", c.leaveTween, "Play");
		return p;
	}

	static dfPanel FBMessage() {
		dfPanel p = Managed("FBMessage", true);
		Label(p, "Text", "Connect to Facebook to play with your friends and get free coins!", 40, 200, 560);
		CloseButton(p);
		return p;
	}

	static dfPanel MessagePopup() {
		dfPanel p = Managed("MessagePopup", true, true, 640, 500);
		// The manager holds the message and confirmation popups in their own fields rather than in
		// ManagedControls.
		BFMessagePopup c = p.gameObject.AddComponent<BFMessagePopup>();
		c.titleLabel = Label(p, "Title", "", 40, 30, 560);
		c.messageLabel = Label(p, "Message", "", 40, 150, 560);
		Button(p, "Ok", "OK", c, "Close", 220, 380);
		return p;
	}

	static dfPanel ConfirmationPopup() {
		dfPanel p = Managed("ConfirmationPopup", true, true, 640, 500);
		BFConfirmationPopup c = p.gameObject.AddComponent<BFConfirmationPopup>();
		c.titleLabel = Label(p, "Title", "", 40, 30, 560);
		c.messageLabel = Label(p, "Message", "", 40, 150, 560);
		Button(p, "Ok", "OK", c, "Ok", 80, 380);
		Button(p, "Cancel", "Cancel", c, "Cancel", 360, 380);
		return p;
	}

	static void GameplayBoard() {
		GameObject go = Root("GameplayBoard");
		// The board root starts inactive, and the manager is given it as its gameplay board.
		go.SetActive(false);
		Manager.GameplayBoard = go;
		Board = go.AddComponent<PZBoardController>();
		PZLevel level = go.AddComponent<PZLevel>();
		PZTutorialController tutorial = go.AddComponent<PZTutorialController>();
		Board.level = level;
		// Board must be set before BoardPrefabs runs, because BoardPrefabs fills the prefab fields
		// through that static.
		Board.backgroundSpriteRenderer = Add<SpriteRenderer>(Board, "Background");
		Board.backgroundSpriteRenderer.gameObject.AddComponent<BFSpriteLoadingBundle>().assetName = "BoardBackground";
		// Every public AudioSource field of the board controller gets a child source named after
		// the field.
		foreach (FieldInfo f in typeof(PZBoardController).GetFields().Where(f => f.FieldType == typeof(AudioSource)))
			f.SetValue(Board, Sound(Board, f.Name));
		BoardPrefabs();
		Board.sparkleLines = Add<ParticleSystem>(Board, "SparkleLines");
		Board.sfxCombo1 = new AudioClip { name = "combo1" };
		Board.sfxCombo2 = new AudioClip { name = "combo2" };

		// Finds the panel by name; First throws if no managed control is called Gameplay.
		dfPanel p = (dfPanel)Manager.ManagedControls.First(c => c.name == "Gameplay");
		level.levelLabel = Label(p, "Level", "", 20, 110, 200);
		level.pointsLabel = Label(p, "Points", "", 250, 110, 150);
		level.movesLabel = Label(p, "Moves", "", 450, 110, 100);
		// A looping ping-pong size tween is placed on the moves label.
		level.movesLabel.gameObject.AddComponent<dfTweenVector2>().LoopType = dfTweenLoopType.PingPong;
		level.star1Sprite = Sprite(p, "Star1Empty", "", 560, 110, 40, 40); level.star1fullSprite = Sprite(p, "Star1", "star", 560, 110, 40, 40);
		level.star2Sprite = Sprite(p, "Star2Empty", "", 600, 110, 40, 40); level.star2fullSprite = Sprite(p, "Star2", "star", 600, 110, 40, 40);
		level.star3Sprite = Sprite(p, "Star3Empty", "", 640, 110, 40, 40); level.star3fullSprite = Sprite(p, "Star3", "star", 640, 110, 40, 40);
		dfLabel combo = Label(p, "ComboPoints", "", 0, 0, 120);
		combo.IsVisible = false;
		level.comboPointsLabel = combo.gameObject.AddComponent<PZFloatingLabel>();
		level.boss1 = Boss(p, "Enemy1");
		level.boss2 = Boss(p, "Enemy2");
		level.boss3 = Boss(p, "Enemy3");
		PowerUp<PZClearRowsEffect>(p, "ClearRows", 40);
		PowerUp<PZScrambleEffect>(p, "Scramble", 200);
		// The more-moves effect gets its enter and leave tweens here, and the level receives the
		// enter tween.
		PZMoreMovesEffect more = PowerUp<PZMoreMovesEffect>(p, "MoreMoves", 360);
		more.tweenEnter = more.gameObject.AddComponent<dfTweenVector3>();
		more.tweenLeave = more.gameObject.AddComponent<dfTweenVector3>();
		level.moreMovesEnter = more.tweenEnter;

		tutorial.handPrefab = Prefab("Tutorial/Hand", h => { h.AddComponent<SpriteRenderer>(); return h.AddComponent<BFMoveLoopAnimator>(); }).GetComponent<BFMoveLoopAnimator>();
		tutorial.tileOverlayPrefab = Prefab("Tutorial/TileOverlay", h => h.AddComponent<SpriteRenderer>()).GetComponent<SpriteRenderer>();
		tutorial.topPanel = Ctl<dfPanel>(p, "TopPanel", 0, 0, 720, 180);
		tutorial.leftTopOverlay = Ctl<dfTextureSprite>(p, "LeftTopOverlay", 0, 0, 720, 180);
		// The right-hand overlays start at x 721 with zero width, just past the 720-wide screen.
		tutorial.rightTopOverlay = Ctl<dfTextureSprite>(p, "RightTopOverlay", 721, 0, 0, 180);
		tutorial.leftBottomOverlay = Ctl<dfTextureSprite>(p, "LeftBottomOverlay", 0, 1160, 720, 120);
		tutorial.rightBottomOverlay = Ctl<dfTextureSprite>(p, "RightBottomOverlay", 721, 1160, 0, 120);
		tutorial.tutorialPanel = Ctl<dfPanel>(p, "Tutorial", 50, 952, 620, 200);
		tutorial.mainLabel = Label(tutorial.tutorialPanel, "Text", "", 20, 20, 580, 120);
		tutorial.closeTutorialButton = Button(tutorial.tutorialPanel, "Close", "OK", tutorial, "CloseTutorial", 420, 140, 180, 50);
		// All overlays and the tutorial panel start hidden. The top panel stays active.
		foreach (dfControl c in new dfControl[] { tutorial.leftTopOverlay, tutorial.rightTopOverlay, tutorial.leftBottomOverlay, tutorial.rightBottomOverlay, tutorial.tutorialPanel })
			c.gameObject.SetActive(false);
	}

	// An enemy slot of the gameplay panel: its colour and the hits left.
	static PZBoss Boss(dfPanel p, string name) {
		// The slot is a 58 by 90 texture sprite at (400, 11) on the gameplay panel.
		dfTextureSprite s = Ctl<dfTextureSprite>(p, name, 400, 11, 58, 90);
		PZBoss b = s.gameObject.AddComponent<PZBoss>();
		// Eight sprites in a fixed order: tile_1 to tile_6, then tile_tough and tile_donut.
		b.tileSprites = new[] { "1", "2", "3", "4", "5", "6", "tough", "donut" }.Select(n => new Sprite { name = "tile_" + n }).ToArray();
		b.hitSprite = Ctl<dfTextureSprite>(s, "Hit", 0, 40, 30, 30);
		b.hitCounter = Label(s, "Counter", "", 30, 40, 30, 30);
		// Each slot starts hidden.
		s.gameObject.SetActive(false);
		return b;
	}

	/// <summary>
	/// Returns the effect component so callers can wire more to it. MoreMoves uses this to add its
	/// tweens.
	/// </summary>
	static T PowerUp<T>(dfPanel p, string name, float x) where T : PZConsumableEffect {
		dfButton b = Ctl<dfButton>(p, name, x, 1160, 120, 110);
		b.Atlas = atlas;
		T effect = b.gameObject.AddComponent<T>();
		PZPowerupButton pb = b.gameObject.AddComponent<PZPowerupButton>();
		// The ready, not-ready and plus sprites overlap at the button's top-right corner, and the
		// count label sits on the ready sprite.
		pb.counterReadyBgSprite = Sprite(b, "Ready", "counter_ready", 80, 0, 40, 40);
		pb.counterNotReadyBgSprite = Sprite(b, "NotReady", "counter_not_ready", 80, 0, 40, 40);
		pb.plusSprite = Sprite(b, "Plus", "plus", 80, 0, 40, 40);
		pb.powerUpIconSprite = Sprite(b, "Icon", "icon_powerup", 20, 20, 80, 80);
		pb.countLabel = Label(pb.counterReadyBgSprite, "Count", "", 0, 0, 40, 40);
		pb.radialSprite = Ctl<dfRadialSprite>(b, "Recharge", 0, 0, 120, 110);
		// The button's click goes to the power-up button's performAction.
		Bind(b, "Click", pb, "performAction");
		return effect;
	}
	#endregion

	#region Prefabs
	static Sprite Art(string name) {
		return new Sprite { name = name };
	}

	// A board piece: a sprite that moves, scales and fades.
	static GameObject Piece(GameObject go, string sprite) {
		// The sprite carries only a name; no image is loaded.
		go.AddComponent<SpriteRenderer>().sprite = Art(sprite);
		go.AddComponent<BFMoveAnimator>();
		go.AddComponent<BFScaleUpDownAnimator>();
		go.AddComponent<BFFadeAnimator>();
		return go;
	}

	/// <summary>
	/// The more callback runs inside the template build while the template is still inactive.
	/// Subtypes use it to add their own fields before the template goes live.
	/// </summary>
	static T Block<T>(string path, Action<T> more = null) where T : PZLevelBlockBasic {
		return Prefab(path, go => {
			T b = Piece(go, "tile_1").AddComponent<T>();
			b.basicSprite1 = Art("tile_1"); b.basicSprite2 = Art("tile_2"); b.basicSprite3 = Art("tile_3");
			b.basicSprite4 = Art("tile_4"); b.basicSprite5 = Art("tile_5"); b.basicSprite6 = Art("tile_6");
			b.selectedBasicSprite1 = Art("tile_1_selected"); b.selectedBasicSprite2 = Art("tile_2_selected"); b.selectedBasicSprite3 = Art("tile_3_selected");
			b.selectedBasicSprite4 = Art("tile_4_selected"); b.selectedBasicSprite5 = Art("tile_5_selected"); b.selectedBasicSprite6 = Art("tile_6_selected");
			// The jail is its own piece under the block, hidden until used.
			GameObject jail = Piece(Add<Transform>(b, "Jail").gameObject, "jail");
			jail.SetActive(false);
			b.jailSprite = jail.transform;
			if (more != null) more(b);
			return b;
		}).GetComponent<T>();
	}

	// A background cell; a line cell also holds the fading strip it lays over its line and its star lines.
	static T Cell<T>(string path, string sprite, GameObject strip = null) where T : PZLevelBgCell {
		return Prefab(path, go => {
			// The cell's renderer starts disabled.
			Piece(go, sprite).GetComponent<SpriteRenderer>().enabled = false;
			go.AddComponent<BFRotateAnimator>();
			T cell = go.AddComponent<T>();
			if (strip != null) {
				typeof(T).GetField("fxFadeStrip").SetValue(cell, strip);
				// A child StarLines object holds both the star-line component and a particle
				// system.
				GameObject stars = Add<ParticleStarlineCross>(cell, "StarLines").gameObject;
				stars.AddComponent<ParticleSystem>();
				typeof(T).GetField("particleStarlineCross").SetValue(cell, stars);
			}
			return cell;
		}).GetComponent<T>();
	}

	// A board effect, drawn in the effects' sorting layer over the blocks.
	static ParticleSystem Particles(string path) {
		return Prefab(path, go => {
			// Effects draw in the Effects sorting layer with order 10.
			BFParticleSortingLayer sorting = go.AddComponent<BFParticleSortingLayer>();
			sorting.sortingLayerName = "Effects";
			sorting.sortingOrder = 10;
			return go.AddComponent<ParticleSystem>();
		}).GetComponent<ParticleSystem>();
	}

	static void BoardPrefabs() {
		PZBoardController b = Board;
		b.basicBlockPrefab = Block<PZLevelBlockBasic>("Board/Block");
		b.crystalBlockPrefab = Block<PZLevelBlockCrystal>("Board/CrystalBlock");
		// The infected block also gets nine infection sprites and a child renderer for the
		// infection.
		b.infectedBlockPrefab = Block<PZLevelBlockInfected>("Board/InfectedBlock", infected => {
			infected.infectedSprites = Enumerable.Range(1, 9).Select(i => Art("infected_" + i)).ToArray();
			infected.infectedSprite = Add<SpriteRenderer>(infected, "Infection").transform;
		});
		b.toughSprite = Art("tough"); b.tough1HitSprite = Art("tough_1hit"); b.tough2HitSprite = Art("tough_2hit"); b.purpleSprite = Art("donut");
		// The one strip template is shared by the horizontal, vertical and cross cells.
		GameObject fadeStrip = Prefab("Board/FadeStrip", go => Piece(go, "strip").transform);
		b.horizontalCellPrefab = Cell<PZLevelPowerUpHorizontal>("Board/HorizontalCell", "cell_horizontal", fadeStrip);
		b.verticalCellPrefab = Cell<PZLevelPowerUpVertical>("Board/VerticalCell", "cell_vertical", fadeStrip);
		b.crossCellPrefab = Cell<PZLevelPowerUpCross>("Board/CrossCell", "cell_cross", fadeStrip);
		b.allColorCellPrefab = Cell<PZLevelPowerUpAllColor>("Board/AllColorCell", "cell_all_color");
		b.swapperCellPrefab = Cell<PZLevelObstacleSwapper>("Board/SwapperCell", "cell_swapper");
		b.particlesPrefab = Particles("Board/Particles");
		b.shatterParticlesPrefab = Particles("Board/ShatterParticles");
		b.chocolateParticlesPrefab = Particles("Board/ChocolateParticles");
		b.crystalParticlesPrefab = Particles("Board/CrystalParticles");
		b.glowPrefab = Prefab("Board/Glow", go => Piece(go, "glow").GetComponent<SpriteRenderer>()).GetComponent<SpriteRenderer>();
		b.glowStarPrefab = Prefab("Board/GlowStar", go => Piece(go, "glow_star").GetComponent<SpriteRenderer>()).GetComponent<SpriteRenderer>();
	}

	static void BuildPrefabs() {
		// Regions 1 to 7 use the seven ranges bounded by regionFirst.
		for (int r = 1; r <= 7; r++) RegionPrefab(r);
		Prefab("Regions/FriendAvatar", go => {
			go.AddComponent<dfTextureSprite>().Size = new Vector2(45, 45);
			return go.AddComponent<BFFriendPortrait>();
		});
		Prefab("RequestCellPanel", go => {
			go.AddComponent<dfPanel>().Size = new Vector2(600, 100);
			PZRequestCellController c = go.AddComponent<PZRequestCellController>();
			c.selectedCheckbox = Checkbox(c, "Selected", 20, 20);
			c.nameLabel = Label(c, "Name", "", 100, 10, 480);
			c.messageLabel = Label(c, "Message", "", 100, 50, 480);
			// A cell's checkbox reports both its click and its change to the cell controller.
			Bind(c.selectedCheckbox, "Click", c, "HandleCheckboxClicked");
			Bind(c.selectedCheckbox, "CheckChanged", c, "HandleCheckboxChanged");
			return c;
		});
		// Builds 2 paths × 2 kinds × 8 colours = 32 templates, such as GafAnims/GafContainerM_1
		// and GafAnimsSD/GafContainerY_30.
		foreach (string path in new[] { "GafAnims/", "GafAnimsSD/" })
			foreach (string kind in new[] { "M_", "Y_" })
				foreach (int colour in new[] { 1, 2, 3, 4, 5, 6, 10, 30 })
					Prefab(path + "GafContainer" + kind + colour, go => {
						go.AddComponent<BFMoveAnimator>();
						go.AddComponent<BFScaleAnimator>();
						PZGafContainer c = go.AddComponent<PZGafContainer>();
						c.gafMovie = go.AddComponent<GAFMovieClip>();
						return c;
					});
	}

	/// <summary>
	/// Region N of the map: its art, the player's avatar and a node per shipped level that
	/// PZMapScrollerController places in it, bottom to top.
	/// </summary>
	static void RegionPrefab(int region) {
		Prefab("Regions/Region" + region, go => {
			dfTextureSprite art = go.AddComponent<dfTextureSprite>();
			art.Size = new Vector2(720, 1280);
			PZRegionController c = go.AddComponent<PZRegionController>();
			// count is the region's level total: region 1 has 17 - 1 = 16 levels.
			int first = regionFirst[region - 1], count = regionFirst[region] - first;
			var nodes = new List<BFLevelNode>();
			for (int level = first; level < regionFirst[region]; level++) {
				int i = level - first;
				// Slots alternate between x 200 and 460 and climb evenly from y 1220. For count 16
				// the step is 1180/17 ≈ 69.4, so slot 0 sits at y ≈ 1150.6 and slot 15 at y ≈
				// 109.4.
				Vector3 at = new Vector3(i % 2 == 0 ? 200 : 460, 1220 - (i + 1) * 1180f / (count + 1), 0);
				// The end-of-world button takes the slot of the first unshipped level, if that
				// level lies in this region. Its click opens PZEndOfWorldController's popup.
				if (level == shippedLevels + 1) {
					dfButton end = Button(art, "EndOfWorld", "?", null, null, at.x, at.y, 60, 60);
					Bind(end, "Click", end.gameObject.AddComponent<PZEndOfWorldController>(), "OpenPopup");
				}
				// Levels past the shipped ones get no node.
				if (level > shippedLevels) continue;
				BFLevelNode node = Ctl<BFLevelNode>(art, level.ToString(), at.x, at.y, 60, 60);
				node.Atlas = atlas;
				node.BackgroundSprite = "node";
				node.LockedSprite = "node_locked";
				node.LevelLabel = Label(node, "Label", "", 0, 10, 60, 40);
				node.StarsSprite = Sprite(node, "Stars", "", 0, 60, 60, 20);
				Bind(node, "Click", node, "OpenLevelStart");
				// Links the previous node to this one, so completing a level unlocks the next
				// level in the same region. The node just added starts with an empty list, so the
				// region's last node unlocks nothing here.
				if (nodes.Count > 0) nodes[nodes.Count - 1].LevelsUnlockedWhenCompleted = new[] { node.gameObject };
				node.LevelsUnlockedWhenCompleted = new GameObject[0];
				nodes.Add(node);
			}
			// The avatar's 1-second move tween reports its end to the region controller's
			// MoveEnded.
			c.AvatarSprite = Ctl<dfTextureSprite>(art, "Avatar", 0, 0, 60, 60);
			dfTweenVector3 move = c.AvatarSprite.gameObject.AddComponent<dfTweenVector3>();
			move.Length = 1f;
			Bind(move, "TweenCompleted", c, "MoveEnded");
			return c;
		});
	}
	#endregion

	#region Input
	/// <summary>Screen point (pixels, origin bottom-left) at the middle of a control.</summary>
	public static Vector2 Centre(dfControl c) {
		Vector3 p = c.GetAbsolutePosition();
		// Converts from the control's top-left-origin position to a bottom-left screen point. A
		// 120 by 110 control at (40, 1160) on a 1280-high screen gives (100, 65).
		return new Vector2(p.x + c.Width / 2, UnityEngine.Screen.height - (p.y + c.Height / 2));
	}

	/// <summary>A tap on a control, as DFGUI's input manager delivers it after hit-testing.</summary>
	public static void Click(dfControl c) {
		Vector2 at = Centre(c);
		// Host's mouse state is set together with each input-manager event, so that both report
		// the same position and button.
		Host.SetMouse(at, true);
		dfInputManager.MouseDown(c, at);
		// A frame runs between the press and the release, so the two are seen in separate frames.
		Host.Frame();
		Host.SetMouse(at, false);
		dfInputManager.MouseUp(c, at);
		Host.Frame();
	}

	/// <summary>A drag over a control from one screen point to another, held still before the
	/// release (no fling).</summary>
	public static void Drag(dfControl c, Vector2 from, Vector2 to) {
		Host.SetMouse(from, true);
		dfInputManager.MouseDown(c, from);
		Host.Frame();
		for (int i = 1; i <= 6; i++) {
			// The t values run 0.2, 0.4, 0.6, 0.8, 1 and 1. The sixth step repeats the end point,
			// so the last frame before the release has no motion.
			Vector2 at = Vector2.Lerp(from, to, Mathf.Min(i / 5f, 1f));
			Host.SetMouse(at, true);
			dfInputManager.MouseMove(c, at);
			Host.Frame();
		}
		Host.SetMouse(to, false);
		dfInputManager.MouseUp(c, to);
		Host.Frame();
	}
	#endregion
}
