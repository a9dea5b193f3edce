// Stand-in for the Unity engine's WWW, Caching and AssetBundle (not Unity itself).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	// file: URLs and http(s) to this machine are really fetched on a background task; any other host
	// fails as on an offline device. The frame loop collects finished requests at the start of a
	// frame, and while any is in flight it lets real time pass with the frames (up to a frame length
	// each), so game-time timeouts are real-time timeouts.
	public class WWW : IDisposable {
		static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
		readonly Task<KeyValuePair<byte[], string>> task;
		bool done;
		byte[] data = new byte[0];
		string err;
		string cacheFile;

		public string url { get; private set; }

		public WWW(string url) : this(url, null, (Dictionary<string, string>)null) { }
		public WWW(string url, byte[] postData, Hashtable headers)
			: this(url, postData, headers == null ? null : headers.Cast<DictionaryEntry>().ToDictionary(e => "" + e.Key, e => "" + e.Value)) { }
		WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			this.url = url;
			task = Task.Run(() => Fetch(url, postData, headers));
			Host.requests.Add(this);
		}
		WWW(string url, byte[] cached, bool fromCache) {
			this.url = url;
			task = Task.FromResult(new KeyValuePair<byte[], string>(cached, null));
			Host.requests.Add(this);
		}

		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1 : 0; } }
		public string error { get { return err; } }
		public string text { get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); } }
		public AssetBundle assetBundle { get { return done && err == null ? new AssetBundle(data) : null; } }
		public void Dispose() { Host.requests.Remove(this); }

		// Keeps a downloaded copy under the data folder, keyed by url and version, and answers
		// from it on later calls without a request.
		public static WWW LoadFromCacheOrDownload(string url, int version) {
			string name = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))) + "_" + version;
			string file = Path.Combine(Host.DataPath, "Caching", name);
			if (Caching.enabled && File.Exists(file)) return new WWW(url, File.ReadAllBytes(file), true);
			return new WWW(url) { cacheFile = Caching.enabled ? file : null };
		}

		static async Task<KeyValuePair<byte[], string>> Fetch(string url, byte[] postData, Dictionary<string, string> headers) {
			try {
				Uri uri;
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) return Fail("<url> malformed");
				if (uri.IsFile) {
					if (!File.Exists(uri.LocalPath)) return Fail("Couldn't open file " + uri.LocalPath);
					return new KeyValuePair<byte[], string>(File.ReadAllBytes(uri.LocalPath), null);
				}
				if ((uri.Scheme != "http" && uri.Scheme != "https") || !uri.IsLoopback) return Fail("Could not resolve host: " + uri.Host);
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				if (postData != null) {
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (var h in headers) {
						if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) && request.Content != null) {
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						} else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				using (HttpResponseMessage response = await client.SendAsync(request)) {
					byte[] body = await response.Content.ReadAsByteArrayAsync();
					string e = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
					return new KeyValuePair<byte[], string>(body, e);
				}
			} catch (Exception e) {
				return Fail(e.GetBaseException().Message);
			}
		}
		static KeyValuePair<byte[], string> Fail(string error) { return new KeyValuePair<byte[], string>(new byte[0], error); }

		internal static void Poll() {
			Task[] pending = Host.requests.Where(r => !r.done).Select(r => (Task)r.task).ToArray();
			if (pending.Length == 0) return;
			Task.WaitAny(pending, TimeSpan.FromSeconds(Host.FrameTime));
			foreach (WWW r in Host.requests.ToArray())
				if (!r.done && r.task.IsCompleted) {
					r.data = r.task.Result.Key;
					r.err = r.task.Result.Value;
					r.done = true;
					Host.requests.Remove(r);
					if (r.err == null && r.cacheFile != null) {
						Directory.CreateDirectory(Path.GetDirectoryName(r.cacheFile));
						File.WriteAllBytes(r.cacheFile, r.data);
					}
				}
		}
	}

	public static class Caching {
		public static bool enabled { get { return true; } }
		public static bool ready { get { return true; } }
	}

	// A bundle's bytes are the text list of the asset names it holds, one a line; Load gives a
	// blank asset of the asked type for a listed name.
	public class AssetBundle : Object {
		string[] names;
		internal AssetBundle(byte[] data) {
			names = new UTF8Encoding(false).GetString(data).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
		}
		public Object Load(string name, Type type) { return names.Contains(name) ? Resources.Placeholder(type, name) : null; }
		public void Unload(bool unloadAllLoadedObjects) { names = new string[0]; }
	}
}
