// Stand-in for the Unity engine's player loop and Time, plus the host-facing Host API that Unity has not (not Unity itself).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Time {
		internal static float scaled, unscaled, delta, fixedT;
		internal static bool inFixed;
		internal static int frames;
		static float scale = 1;
		public static float time { get { return inFixed ? fixedT : scaled; } }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : delta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get { return scale; } set { if (value < 0) throw new ArgumentException("timeScale < 0"); scale = value; } }
		/// <summary>
		/// This stub adds FrameTime on each Frame, so this counts simulated time and ignores the
		/// wall clock that Unity's value follows.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaled; } }
	}

	// Drives the stand-in as Unity's player loop would. Scene objects get Awake/OnEnable when they
	// first are active in the hierarchy; objects made inside a scene builder get them after the
	// builder returns (all fields wired first, as a scene load does). Prefab templates get none.
	public static class Host {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Invocation> invokes = new List<Invocation>();
		internal static List<WWW> requests = new List<WWW>();
		internal static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();
		internal static string pendingLevel;
		internal static int suspend;
		static string dataPath;

		internal class Invocation { public MonoBehaviour owner; public string method; public float at, rate; }

		public static List<string> GUIText = new List<string>();
		public static List<string> Log = new List<string>();
		// Added to the contract: the device clock when the run started (taken at each Reset).
		public static DateTime StartClock { get; private set; } = DateTime.Now;
		public static float FrameTime { get; set; } = 1f / 30f;
		public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;
		public static string ResourcesPath { get; set; }
		public static string DataPath {
			get { if (dataPath == null) DataPath = Path.Combine(Path.GetTempPath(), "unity-standin-data"); return dataPath; }
			set { dataPath = Path.GetFullPath(value); Directory.CreateDirectory(dataPath); PlayerPrefs.Load(); }
		}

		public static void Reset() {
			// Objects left from the last run are only marked destroyed and get no OnDisable or
			// OnDestroy, unlike a Unity scene unload, which sends them.
			foreach (GameObject go in objects.Concat(prefabs.Values)) Kill(go);
			objects.Clear(); destroys.Clear(); AudioSource.delayed.Clear(); coroutines.Clear(); invokes.Clear(); requests.Clear();
			prefabs.Clear(); scenes.Clear(); assets.Clear(); GUIText.Clear(); Log.Clear();
			pendingLevel = null; suspend = 0; StartClock = DateTime.Now;
			Time.scaled = Time.unscaled = Time.delta = Time.fixedT = 0; Time.frames = 0; Time.inFixed = false;
			Time.timeScale = 1; Time.fixedDeltaTime = 0.02f; FrameTime = 1f / 30f;
			Input.mousePosition = Vector3.zero; Input.down = Input.pressed = false;
			SetScreen(720, 1280);
			Platform = RuntimePlatform.Android;
			Application.targetFrameRate = -1;
			// Seeded the same on every start, so that an input file replays the same game.
			Random.rng = new System.Random(0);
			PlayerPrefs.Load();
		}

		public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

		public static void RegisterPrefab(string path, GameObject prefab) { MarkTemplate(prefab); prefabs[path] = prefab; }
		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		public static void SetMouse(Vector3 position, bool down) {
			Input.mousePosition = position;
			if (down && !Input.down) Input.pressed = true;
			Input.down = down;
		}

		public static void Pause(bool paused) {
			foreach (MonoBehaviour b in Behaviours()) if (b.enabled) Send(b, "OnApplicationPause", paused);
		}

		public static void Run(float seconds) {
			for (float t = 0; t < seconds - 1e-4f; t += FrameTime) Frame();
		}

		public static void Frame() {
			WWW.Poll();
			Time.frames++;
			Time.unscaled += FrameTime;
			Time.delta = FrameTime * Time.timeScale;
			Time.scaled += Time.delta;
			foreach (MonoBehaviour b in Behaviours())
				if (!b.started && b.enabled && b.gameObject.activeInHierarchy) { b.started = true; Send(b, "Start"); }
			while (Time.fixedT + Time.fixedDeltaTime <= Time.scaled) {
				Time.fixedT += Time.fixedDeltaTime;
				Time.inFixed = true;
				try { Each("FixedUpdate"); } finally { Time.inFixed = false; }
			}
			// No LateUpdate is sent, where Unity sends it after Update and after the coroutines
			// that wait one frame.
			Each("Update");
			RunInvokes();
			AudioSource.PlayDue();
			foreach (Coroutine c in coroutines.ToArray()) if (!c.done && Ready(c)) Step(c);
			coroutines.RemoveAll(c => c.done);
			GUIText.Clear();
			// This stub sends OnGUI once per frame, right after GUIText is emptied, where Unity
			// sends it for each GUI event, at least once for layout and once for repaint.
			Each("OnGUI");
			EndOfFrame();
			Input.pressed = false;
		}

		static void Each(string message) {
			foreach (MonoBehaviour b in Behaviours()) if (b.started && b.enabled && b.gameObject.activeInHierarchy) Send(b, message);
		}

		static List<MonoBehaviour> Behaviours() {
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour && c) list.Add((MonoBehaviour)c);
			return list;
		}

		static void RunInvokes() {
			foreach (Invocation i in invokes.OrderBy(i => i.at).ToArray()) {
				if (!invokes.Contains(i)) continue;
				if (!i.owner) { invokes.Remove(i); continue; }
				while (i.at <= Time.time && invokes.Contains(i)) {
					if (i.rate > 0) i.at += i.rate; else invokes.Remove(i);
					Call(i.owner, i.method, new object[0], false);
				}
			}
		}

		static void EndOfFrame() {
			foreach (var d in destroys.ToArray())
				if (d.Value <= Time.time) { destroys.Remove(d); DestroyNow(d.Key); }
			if (pendingLevel != null) {
				string level = pendingLevel;
				pendingLevel = null;
				foreach (GameObject go in objects.ToArray())
					if (go && go.transform.parent == null && !go.keep) DestroyNow(go);
				suspend++;
				try { scenes[level](); } finally { suspend--; }
				foreach (GameObject go in objects.ToArray()) if (go && go.transform.parent == null) RefreshTree(go);
			}
		}

		internal static void MarkTemplate(GameObject go) {
			go.template = true;
			objects.Remove(go);
			foreach (Transform c in go.transform.children) MarkTemplate(c.gameObject);
		}

		// Brings a component's messages in line with its state: Awake once its object is active,
		// OnEnable/OnDisable as it turns on or off, coroutines stopped when its object goes inactive.
		internal static void Refresh(Component c) {
			if (suspend > 0 || c.destroyed || c.go.template) return;
			var a = c as AudioSource;
			if (a != null) {
				bool playing = a.go.activeInHierarchy && a.enabled;
				if (playing && !a.onEnabled && a.playOnAwake) a.Play();
				if (!playing) a.Stop();
				a.onEnabled = playing;
			}
			if (!(c is MonoBehaviour)) return;
			var b = (MonoBehaviour)c;
			if (b.go.activeInHierarchy && !b.awoken) { b.awoken = true; Send(b, "Awake"); }
			bool active = b.go.activeInHierarchy;
			if (!active) StopCoroutines(b);
			bool on = active && b.enabled && !b.destroyed;
			if (on != b.onEnabled) { b.onEnabled = on; Send(b, on ? "OnEnable" : "OnDisable"); }
		}

		internal static void RefreshTree(GameObject go) {
			if (suspend > 0 || go.destroyed) return;
			foreach (Component c in go.components.ToArray()) Refresh(c);
			foreach (Transform t in go.transform.children.ToArray()) RefreshTree(t.gameObject);
		}

		internal static void DestroyNow(Object o) {
			if (!o) return;
			var go = o as GameObject;
			if (go != null) {
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				DestroyTree(go);
				return;
			}
			var c = o as Component;
			if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
			if (c != null) { Finish(c); c.go.components.Remove(c); }
			o.destroyed = true;
		}

		static void DestroyTree(GameObject go) {
			foreach (Component c in go.components.ToArray()) Finish(c);
			foreach (Transform t in go.transform.children.ToArray()) DestroyTree(t.gameObject);
			go.destroyed = true;
			objects.Remove(go);
		}

		static void Finish(Component c) {
			var b = c as MonoBehaviour;
			if (b != null && !b.destroyed) {
				StopCoroutines(b);
				invokes.RemoveAll(i => i.owner == b);
				if (b.onEnabled) { b.onEnabled = false; Send(b, "OnDisable"); }
				if (b.awoken) Send(b, "OnDestroy");
			}
			c.destroyed = true;
		}

		static void Kill(GameObject go) {
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
			foreach (Transform t in go.transform.children) Kill(t.gameObject);
		}

		internal static void StopCoroutines(MonoBehaviour b) { foreach (Coroutine c in coroutines) if (c.owner == b) c.done = true; }

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		static bool Ready(Coroutine c) {
			if (!c.owner) { c.done = true; return false; }
			if (c.frame >= Time.frames) return false;
			object w = c.wait;
			if (w is WaitForSeconds) return Time.time >= c.resumeAt;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is WWW) return ((WWW)w).isDone;
			return true;
		}

		static void Step(Coroutine c) {
			c.frame = Time.frames;
			bool more;
			try { more = c.routine.MoveNext(); } catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more) { c.done = true; return; }
			object w = c.routine.Current;
			if (w is IEnumerator) w = StartCoroutine(c.owner, (IEnumerator)w);
			c.wait = w;
			if (w is WaitForSeconds) c.resumeAt = Time.time + ((WaitForSeconds)w).seconds;
		}

		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		static MethodInfo Find(Type type, string name, int args) {
			string key = type.AssemblyQualifiedName + ":" + name + ":" + args;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
			return methods[key] = m;
		}

		// Sends an engine message if the behaviour has it; an exception is logged, as Unity does.
		internal static void Send(MonoBehaviour b, string message, params object[] args) {
			MethodInfo m = Find(b.GetType(), message, args.Length);
			if (m == null) return;
			try {
				var e = m.Invoke(b, args) as IEnumerator;
				if (e != null) StartCoroutine(b, e);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		// Invoke and StartCoroutine(name): the method by name at any access level.
		internal static object Call(MonoBehaviour b, string name, object[] args, bool rethrow) {
			MethodInfo m = Find(b.GetType(), name, args.Length);
			if (m == null) { Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + name + " couldn't be called."); return null; }
			try {
				return m.Invoke(b, args);
			} catch (TargetInvocationException e) {
				if (rethrow) throw e.InnerException;
				Debug.LogException(e.InnerException);
				return null;
			}
		}
	}
}
