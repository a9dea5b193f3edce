// Stand-in for the Unity engine's Resources and its assets: TextAsset, Sprite, Texture, Texture2D, Material, AudioClip (not Unity itself).
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine {
	public static class Resources {
		static readonly string[] textTypes = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		static readonly string[] imageTypes = { ".png", ".jpg", ".jpeg", ".psd", ".tga", ".gif" };
		static readonly string[] soundTypes = { ".wav", ".mp3", ".ogg", ".aif" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		// A registered prefab, else the file at path (without extension) under Host.ResourcesPath
		// read as text, or a blank placeholder for art and sound; null when nothing fits the type.
		public static Object Load(string path, Type type) {
			GameObject prefab;
			if (Host.prefabs.TryGetValue(path, out prefab) && prefab) {
				if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
				if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
			}
			if (Host.ResourcesPath == null) return null;
			string dir = Path.Combine(Host.ResourcesPath, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(path);
			foreach (string file in Directory.GetFiles(dir, name + ".*").OrderBy(f => f, StringComparer.Ordinal)) {
				if (Path.GetFileNameWithoutExtension(file) != name) continue;
				Object asset = Asset(file, path, type);
				if (asset != null) return asset;
			}
			return null;
		}

		static Object Asset(string file, string path, Type type) {
			string ext = Path.GetExtension(file).ToLowerInvariant(), key = path + "|" + type.FullName + "|" + ext;
			Object asset;
			if (Host.assets.TryGetValue(key, out asset)) return asset;
			if (textTypes.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(File.ReadAllBytes(file));
			else if (soundTypes.Contains(ext) && type.IsAssignableFrom(typeof(AudioClip))) asset = new AudioClip();
			else if (imageTypes.Contains(ext) && type != typeof(AudioClip)) asset = Placeholder(type, Path.GetFileName(path));
			if (asset == null) return null;
			asset.name = Path.GetFileName(path);
			return Host.assets[key] = asset;
		}

		// A blank asset of the asked art type (a Texture2D when any Object is asked for).
		internal static Object Placeholder(Type type, string name) {
			Object o = null;
			if (type == typeof(Sprite)) o = new Sprite { texture = new Texture2D { name = name } };
			else if (type.IsAssignableFrom(typeof(Texture2D))) o = new Texture2D();
			else if (type == typeof(AudioClip)) o = new AudioClip();
			else if (type == typeof(Material)) o = new Material();
			if (o != null) o.name = name;
			return o;
		}

		public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { asset = Load(path) }; }
	}

	// Loaded at once; a coroutine that yields it resumes on the next frame.
	public class ResourceRequest : AsyncOperation {
		public Object asset { get; internal set; }
	}

	public class TextAsset : Object {
		readonly byte[] data;
		internal TextAsset(byte[] data) { this.data = data; }
		public string text { get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); } }
	}

	public class Texture : Object { }

	public class Texture2D : Texture { }

	public class Sprite : Object {
		public Texture2D texture { get; internal set; }
	}

	public class Material : Object {
		public Color color = Color.white;
	}

	public class AudioClip : Object { }


}
