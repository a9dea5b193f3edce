// Stand-in for the Language localisation helper: texts from the game's strings file in Resources (not the library itself).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads Resources/Strings (one KEY=text per line). A key missing from the file, or a missing
/// file, answers the key itself.
/// </summary>
public static class Language {
	static TextAsset loaded;
	static Dictionary<string, string> texts = new Dictionary<string, string>();

	public static string Get(string key) {
		TextAsset file = Resources.Load("Strings", typeof(TextAsset)) as TextAsset;
		if (file == null) return key;
		if (!ReferenceEquals(file, loaded)) {
			loaded = file;
			texts = new Dictionary<string, string>();
			foreach (string line in file.text.Split('\n')) {
				int eq = line.IndexOf('=');
				if (eq > 0) texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).TrimEnd('\r');
			}
		}
		string text;
		return texts.TryGetValue(key, out text) ? text : key;
	}
}
