/*
 * Run splits a line into words and dispatches on the first one. Each command's failure is written
 * to output as a line instead of being thrown. Find locates objects by managed-control name or by
 * path. Reachable and Unpressable refuse what a touch could not press. Tap, Check and Node click
 * through Scenes, Drag feeds mouse positions frame by frame, and Screen renders the visible state
 * as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Reads the Player's input lines (wait, tap, check, node, scroll, swap, touch, pause, resume,
/// screen, quit), echoes each one and acts on the running scene as a player's touches would.
/// </summary>
public class Commands {
	readonly TextWriter output;

	public Commands(TextWriter output) {
		this.output = output;
	}

	/// <summary>Runs one line; false once the line is quit.</summary>
	public bool Run(string line) {
		line = line.Trim();
		// Blank and "#" lines are neither echoed nor run, and they do not stop the input.
		if (line.Length == 0 || line.StartsWith("#")) return true;
		output.WriteLine("> " + line);
		// Null separators split on any whitespace; for example, "swap 2 3 2 4" gives five words.
		// a[0] always exists, because the trimmed line is non-empty.
		string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		try {
			switch (a[0]) {
			case "quit": return false;
			case "wait": Host.Run(F(a[1])); break;
			case "tap": Tap(a[1], a[2]); break;
			case "check": Check(a[1], a[2] == "on"); break;
			case "node": Node(a[1]); break;
			case "scroll": Scroll(F(a[1])); break;
			case "swap": Drag(int.Parse(a[1]), int.Parse(a[2]), int.Parse(a[3]), int.Parse(a[4])); break;
			// Both ends are the same cell, so Drag performs a tap.
			case "touch": Drag(int.Parse(a[1]), int.Parse(a[2]), int.Parse(a[1]), int.Parse(a[2])); break;
			// One frame runs so that the pause state is applied before the next command.
			case "pause": Host.Pause(true); Host.Frame(); break;
			case "resume": Host.Pause(false); Host.Frame(); break;
			case "screen": output.Write(Screen()); break;
			default: output.WriteLine("unknown command " + a[0]); break;
			}
		} catch (IndexOutOfRangeException) {
			// A command with too few words fails when it reads past the end of a.
			output.WriteLine("missing argument");
		} catch (InvalidOperationException e) {
			output.WriteLine("refused: " + e.Message);
		} catch (Exception e) {
			// This branch catches "not found" (an ArgumentException) and number parse errors.
			// Reflection-wrapped exceptions are replaced by their inner exception.
			output.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e));
		}
		return true;
	}

	public void RunAll(TextReader input) {
		string line;
		// Input stops at its end or after quit.
		while ((line = input.ReadLine()) != null && Run(line)) { }
	}

	static float F(string s) {
		// Uses the invariant culture, so "0.5" parses the same whatever the machine's locale.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	// A managed control by its name, or a scene object by its path; names are matched without
	// their spaces ("LevelStart" for "Level Start").
	public static GameObject Find(string path) {
		// Managed controls are searched first, including inactive ones. The first match across the
		// roots wins.
		foreach (GameObject root in Scenes.Roots)
			foreach (BFManagedControl m in root.GetComponentsInChildren<BFManagedControl>(true))
				if (Bare(m.Name) == path) return m.gameObject;
		// Only object names have their spaces removed, so a path containing spaces never matches.
		// "A/B" tries every object named A until one has a direct child B.
		string[] parts = path.Split('/');
		foreach (GameObject root in Scenes.Roots)
			foreach (Transform t in root.GetComponentsInChildren<Transform>(true)) {
				if (Bare(t.name) != parts[0]) continue;
				Transform at = t;
				for (int i = 1; at != null && i < parts.Length; i++) at = Child(at, parts[i]);
				if (at != null) return at.gameObject;
			}
		return null;
	}

	static string Bare(string name) {
		return name.Replace(" ", "");
	}

	static Transform Child(Transform t, string name) {
		foreach (Transform c in t) if (Bare(c.name) == name) return c;
		return null;
	}

	// The object must be on screen and not under a disabled panel, as a touch would need.
	GameObject Reachable(string path) {
		GameObject go = Find(path);
		if (go == null) throw new ArgumentException(path + " not found");
		if (!go.activeInHierarchy) throw new InvalidOperationException(path + " is not on screen");
		// The walk goes up to the root, and any disabled dfControl on the way refuses the object.
		for (Transform t = go.transform; t != null; t = t.parent) {
			dfControl c = t.GetComponent<dfControl>();
			if (c != null && !c.IsEnabled) throw new InvalidOperationException(path + " is disabled");
		}
		return go;
	}

	// Why a touch can't press the control (null when it can): it must be shown, on screen and enabled.
	static string Unpressable(dfControl c) {
		// Checks run in order, hidden, then off screen, then disabled, and the first failing one
		// is reported.
		if (!c.gameObject.activeInHierarchy || !c.IsVisible) return "hidden";
		if (OffScreen(c)) return "off screen";
		return c.IsEnabled ? null : "disabled";
	}

	// Presses a control under OBJECT whose Click the scene binds to METHOD, as a touch does.
	void Tap(string path, string method) {
		GameObject go = Find(path);
		if (go == null) throw new ArgumentException(path + " not found");
		List<dfControl> buttons = go.GetComponentsInChildren<dfEventBinding>(true)
			.Where(b => b.EventName == "Click" && b.MethodName == method).Select(b => (dfControl)b.Source).ToList();
		if (buttons.Count == 0) throw new InvalidOperationException("no button for " + method + " on " + path);
		// The first pressable button is preferred. If none is pressable, the first button is kept
		// so that its reason is reported.
		dfControl button = buttons.FirstOrDefault(b => Unpressable(b) == null) ?? buttons[0];
		string why = Unpressable(button);
		if (why != null) throw new InvalidOperationException(path + "'s " + method + " button is " + why);
		Scenes.Click(button);
	}

	void Check(string path, bool on) {
		dfCheckbox box = Reachable(path).GetComponentInChildren<dfCheckbox>();
		string why = Unpressable(box);
		if (why != null) throw new InvalidOperationException(path + " is " + why);
		// The box is clicked only if its state differs, so "check X on" on an already checked box
		// does nothing.
		if (box.IsChecked != on) Scenes.Click(box);
	}

	void Node(string level) {
		// Nodes match by exact name, and only active ones are searched. The map is checked after
		// the node is found.
		BFLevelNode node = Scenes.Map.GetComponentsInChildren<BFLevelNode>().FirstOrDefault(n => n.name == level);
		if (node == null) throw new ArgumentException("node " + level + " is not on the map");
		Reachable("Map");
		if (!node.IsVisible) throw new InvalidOperationException("node " + level + " is off screen");
		Scenes.Click(node);
	}

	// The finger goes DY pixels down the screen (negative: up), so a positive DY shows the map above.
	void Scroll(float dy) {
		Reachable("Map");
		// Scroll 200 drags from (360, 640) to (360, 440). Half a second then passes, so the scroll
		// can move before the next command.
		Scenes.Drag(Scenes.MapScroll, new Vector2(360, 640), new Vector2(360, 640 - dy));
		Host.Run(0.5f);
	}

	// Drags a board cell onto another (or taps it when both are the same) through the mouse that
	// the board reads in Update.
	void Drag(int r, int c, int r2, int c2) {
		// Drag runs five frames: press at from, three steps at 1/3, 2/3 and 1 of the way, then
		// release at to. From x 100 to 250, the steps fall at 150, 200 and 250.
		PZBoardController board = Scenes.Board;
		if (!board || !board.gameObject.activeInHierarchy) throw new InvalidOperationException("no board on screen");
		Vector3 from = Camera.main.WorldToScreenPoint(board.PositionFor(r, c));
		Vector3 to = Camera.main.WorldToScreenPoint(board.PositionFor(r2, c2));
		Host.SetMouse(from, true);
		Host.Frame();
		for (int i = 1; i <= 3; i++) {
			Host.SetMouse(Vector3.Lerp(from, to, i / 3f), true);
			Host.Frame();
		}
		Host.SetMouse(to, false);
		Host.Frame();
	}

	/// <summary>What the screen shows: open panels top first with their visible texts, the HUD,
	/// the map's nodes and the board.</summary>
	public string Screen() {
		var s = new StringWriter();
		var panels = new List<dfControl>();
		// Only active managed controls are listed. They print highest ZOrder first, under their
		// managed name or else their object name.
		foreach (GameObject root in Scenes.Roots)
			foreach (BFManagedControl m in root.GetComponentsInChildren<BFManagedControl>())
				panels.Add(m.GetComponent<dfControl>());
		foreach (dfControl p in panels.OrderByDescending(p => p.ZOrder)) {
			BFManagedControl m = p.GetComponent<BFManagedControl>();
			s.WriteLine("[" + (string.IsNullOrEmpty(m.Name) ? p.name : m.Name) + "]" + (p.IsEnabled ? "" : " (disabled)"));
			Texts(p.transform, s, "  ");
			if (p == Scenes.Map) MapNodes(s);
		}
		// Fixed panels are printed only while they are active.
		foreach (dfControl p in Scenes.Fixed)
			if (p.gameObject.activeInHierarchy) {
				s.WriteLine("[" + p.name + "]");
				Texts(p.transform, s, "  ");
			}
		if (Scenes.Board && Scenes.Board.gameObject.activeInHierarchy) BoardText(s);
		foreach (string g in Host.GUIText) s.WriteLine("GUI: " + g);
		return s.ToString();
	}

	static void Texts(Transform t, StringWriter s, string indent) {
		foreach (Transform child in t) {
			GameObject go = child.gameObject;
			// Inactive objects, nested managed controls (printed as panels of their own) and level
			// nodes are skipped, along with their subtrees. Objects without a dfControl are still
			// searched.
			if (!go.activeInHierarchy || go.GetComponent<BFManagedControl>() != null || go.GetComponent<BFLevelNode>() != null) continue;
			dfControl c = go.GetComponent<dfControl>();
			if (c != null && (!c.IsVisible || OffScreen(c))) continue;
			// A label prints only when its text is non-empty. A button prints in parentheses, a
			// checkbox as on or off, and a sprite with its sprite name in angle brackets.
			if (c is dfLabel && ((dfLabel)c).Text != "") s.WriteLine(indent + c.name + ": " + ((dfLabel)c).Text);
			else if (c is dfButton && !(c is BFLevelNode)) s.WriteLine(indent + "(" + c.name + ")" + (((dfButton)c).Text != "" ? " " + ((dfButton)c).Text : ""));
			else if (c is dfCheckbox) s.WriteLine(indent + c.name + ": " + (((dfCheckbox)c).IsChecked ? "on" : "off"));
			else if (c is dfSprite && !string.IsNullOrEmpty(((dfSprite)c).SpriteName)) s.WriteLine(indent + c.name + " <" + ((dfSprite)c).SpriteName + ">");
			Texts(child, s, indent);
		}
	}

	static bool OffScreen(dfControl c) {
		Vector3 p = c.GetAbsolutePosition();
		// A control counts as off screen only when it lies wholly outside the screen. At x -50
		// with width 40, its right edge is -10, so it is off screen.
		return p.x >= UnityEngine.Screen.width || p.y >= UnityEngine.Screen.height || p.x + c.Width <= 0 || p.y + c.Height <= 0;
	}

	static void MapNodes(StringWriter s) {
		// Regions print in MapScroll's control order, with "(Clone)" removed from their names.
		s.WriteLine("  regions (top first): " + string.Join(" ", Scenes.MapScroll.Controls.Select(r => r.name.Replace("(Clone)", "")).ToArray()));
		var nodes = Scenes.Map.GetComponentsInChildren<BFLevelNode>().Where(n => n.IsVisible).OrderBy(n => n.Level);
		s.WriteLine("  nodes: " + string.Join(", ", nodes.Select(n => n.name + (n.IsLocked ? " locked" : " " + n.Stars + "*"))));
		foreach (PZRegionController r in Scenes.Map.GetComponentsInChildren<PZRegionController>())
			if (r.AvatarSprite.gameObject.activeSelf) {
				// The avatar's node is the one, inactive nodes included, whose position plus
				// AvatarOffset is nearest to the avatar sprite.
				BFLevelNode at = r.GetComponentsInChildren<BFLevelNode>(true)
					.OrderBy(n => (n.RelativePosition + r.AvatarOffset() - r.AvatarSprite.RelativePosition).magnitude).FirstOrDefault();
				if (at != null) s.WriteLine("  avatar at node " + at.name);
			}
		foreach (BFFriendPortrait f in Scenes.Map.GetComponentsInChildren<BFFriendPortrait>()) {
			// The portrait's parent must hold a PZRegionController. A region without nodes prints
			// "?".
			Vector3 offset = f.transform.parent.GetComponent<PZRegionController>().FriendAvatarOffset();
			BFLevelNode at = f.transform.parent.GetComponentsInChildren<BFLevelNode>(true)
				.OrderBy(n => (n.RelativePosition + offset - f.GetComponent<dfControl>().RelativePosition).magnitude).FirstOrDefault();
			s.WriteLine("  friends " + string.Join(" ", f.friendIds.ToArray()) + " at node " + (at != null ? at.name : "?"));
		}
	}

	static void BoardText(StringWriter s) {
		PZBoardController board = Scenes.Board;
		PZLevel level = board.GetComponent<PZLevel>();
		s.WriteLine("[Board] level " + BFPlayer.Instance.currentLevel + ", points " + level.points + ", moves " + level.maxMoves);
		// Only bosses whose object is active are printed. "stunned" appears while stunTurns is
		// above 0.
		foreach (PZBoss b in new[] { level.boss1, level.boss2, level.boss3 })
			if (b.gameObject.activeSelf)
				s.WriteLine("  " + b.name + ": " + b.requiredColor + " " + b.totalCleared + "/" + b.requiredNumber + ", counter " + b.hitCounter.Text + (b.stunTurns > 0 ? ", stunned" : ""));
		// With no blocks, only the header and the bosses are printed.
		if (board.levelBlocks == null) return;
		// Rows print from DIM-1 down to 0. levelBlocks is indexed column first. Each cell is "#"
		// where the position is disabled, "." where it is empty, or else the block type as a
		// number padded to three characters.
		for (int r = PZBoardController.DIM - 1; r >= 0; r--) {
			string row = "  " + r + ":";
			for (int c = 0; c < PZBoardController.DIM; c++) {
				PZLevelBlockController b = board.levelBlocks[c, r];
				row += !level.PositionEnabledAt(r, c) ? "  #" : b == null ? "  ." : string.Format("{0,3}", (int)b.Type);
			}
			s.WriteLine(row);
		}
	}
}
