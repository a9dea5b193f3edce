using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

// Data folders for a test's runs, deleted after it; the engine is cleared.
public abstract class TempFolders : IDisposable
{
	readonly List<string> folders = new List<string>();

	public virtual void Dispose()
	{
		Host.Reset();
		Host.DataPath = Path.Combine(Path.GetTempPath(), "game-tests");
		foreach (string folder in folders) {
			Directory.Delete(folder, true);
		}
	}

	protected string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		folders.Add(folder);
		return folder;
	}
}

// A run of the game as the Player hosts it: its scenes on a fresh data folder, its input lines.
public abstract class PlayerRun : TempFolders
{
	readonly StringWriter output = new StringWriter();
	protected Commands commands;

	// A run of the game on a data folder: the downloading scene, then the map.
	protected void Start(string folder, string cloud = null, string billing = null)
	{
		Scenes.Setup(folder, null, billing, cloud);
		Scenes.Start();
		commands = new Commands(output);
	}

	// The first run enters level 1 by itself; this leaves it for the map.
	protected void ToMap()
	{
		Run("wait 3", "tap Gameplay OpenPause", "tap Pause Quit", "wait 1", "tap LevelFailed ClosePanel", "wait 1");
	}

	protected void Run(params string[] lines)
	{
		foreach (string line in lines) {
			commands.Run(line);
		}
	}

	protected static string Top()
	{
		BFManagedControl top = Scenes.Roots.SelectMany(r => r.GetComponentsInChildren<BFManagedControl>())
			.OrderByDescending(m => m.GetComponent<dfControl>().ZOrder).First();
		return top.Name;
	}
}
