// Stand-in for the Unity engine's Application, Screen, SystemInfo, PlayerPrefs, Debug and Input (not Unity itself).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine {
	public enum RuntimePlatform { Android, IPhonePlayer, WindowsWebPlayer, OSXWebPlayer }
	public enum DeviceType { Handheld, Desktop }
	public enum SystemLanguage {
		Afrikaans, Albanian, Arabic, Basque, Bulgarian, Belarusian, Catalan, Chinese, Croatian, Czech, Danish, Dutch, English,
		Estonian, Faeroese, Farsi, Finnish, French, Gaelic, Irish, German, Greek, Hebrew, Hindi, Hungarian, Icelandic, Indonesian,
		Italian, Japanese, Korean, Latvian, Lithuanian, Macedonian, Malaysian, Maltese, Norwegian, Polish, Portuguese, Romanian,
		Russian, Sami, Serbian, Slovak, Slovenian, Sorbian, Spanish, Sutu, Swedish, Thai, Tsonga, Tswana, Turkish, Ukrainian, Urdu,
		Venda, Vietnamese, Xhosa, Yiddish, Zulu, Unknown
	}

	public static class Application {
		/// <summary>
		/// Returns the host's DataPath rather than Unity's per-application storage folder; unless
		/// the host sets DataPath, that is a folder under the system temp path.
		/// </summary>
		public static string persistentDataPath { get { return Host.DataPath; } }
		public static RuntimePlatform platform { get { return Host.Platform; } }
		public static bool isWebPlayer { get { return platform == RuntimePlatform.WindowsWebPlayer || platform == RuntimePlatform.OSXWebPlayer; } }
		public static int targetFrameRate = -1;
		// The device's UI language, by its English name.
		public static SystemLanguage systemLanguage { get {
			CultureInfo c = CultureInfo.CurrentUICulture;
			while (!c.IsNeutralCulture && !c.Equals(CultureInfo.InvariantCulture)) c = c.Parent;
			SystemLanguage l;
			return Enum.TryParse(c.EnglishName.Split(' ')[0], out l) ? l : SystemLanguage.Unknown;
		} }
		public static void LoadLevel(string name) {
			if (!Host.scenes.ContainsKey(name)) { Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings."); return; }
			Host.pendingLevel = name;
		}
		/// <summary>
		/// This stub only logs the script, where Unity runs it in the web page around the player.
		/// </summary>
		public static void ExternalEval(string script) { Debug.Log("ExternalEval: " + script); }
		public static void ExternalCall(string functionName, params object[] args) {
			Debug.Log("ExternalCall: " + functionName + "(" + string.Join(", ", Array.ConvertAll(args ?? new object[0], a => "" + a)) + ")");
		}
	}

	public struct Resolution {
		public int width, height;
	}

	public static class Screen {
		public static int width = 720, height = 1280;
		/// <summary>
		/// This stub gives a fixed 320 whatever the screen, where Unity reports the device's own
		/// value.
		/// </summary>
		public static float dpi { get { return 320; } }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
	}

	public static class SystemInfo {
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static string deviceModel { get { return RuntimeInformation.OSArchitecture + " " + Environment.MachineName; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return Host.Platform == RuntimePlatform.Android || Host.Platform == RuntimePlatform.IPhonePlayer ? DeviceType.Handheld : DeviceType.Desktop; } }
	}

	// Kept in the file "PlayerPrefs.txt" in persistentDataPath, written on every change.
	public static class PlayerPrefs {
		static Dictionary<string, object> values = new Dictionary<string, object>();
		static string File { get { return Path.Combine(Host.DataPath, "PlayerPrefs.txt"); } }

		internal static void Load() {
			values.Clear();
			if (!System.IO.File.Exists(File)) return;
			foreach (string line in System.IO.File.ReadAllLines(File)) {
				string[] p = line.Split('\t');
				if (p.Length != 3) continue;
				string k = Unescape(p[1]), v = Unescape(p[2]);
				values[k] = p[0] == "i" ? (object)int.Parse(v, CultureInfo.InvariantCulture) : v;
			}
		}
		public static void Save() {
			var sb = new StringBuilder();
			foreach (var kv in values)
				sb.Append(kv.Value is int ? "i" : "s").Append('\t').Append(Escape(kv.Key)).Append('\t')
					.Append(Escape(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))).Append('\n');
			System.IO.File.WriteAllText(File, sb.ToString());
		}
		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s) {
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
		/// <summary>
		/// Every set rewrites the whole file at once, where Unity keeps changes in memory until
		/// Save or quit.
		/// </summary>
		static void Set(string key, object value) { values[key] = value; Save(); }
		static T Get<T>(string key, T def) { object v; return values.TryGetValue(key, out v) && v is T ? (T)v : def; }

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static string GetString(string key) { return Get(key, ""); }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
	}

	public static class Debug {
		static void Write(string line) { Host.Log.Add(line); Console.WriteLine(line); }
		public static void Log(object message) { Write(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { Write("Warning: " + message); }
		public static void LogError(object message) { Write("Error: " + message); }
		public static void LogException(Exception e) { Write("Exception: " + e); }
		// Pauses the editor; a player has nothing to pause.
		public static void Break() { }
	}

	public static class Input {
		internal static bool down, pressed;
		public static Vector3 mousePosition { get; internal set; }
		/// <summary>
		/// Only button 0, the host's single pointer, can be down in this stub, where Unity reads
		/// each mouse button.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && down; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && pressed; }
	}
}
