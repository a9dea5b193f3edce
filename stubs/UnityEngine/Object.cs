// Stand-in for the Unity engine's Object, GameObject, Component and Behaviour (not Unity itself).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	public class Object {
		[NonSerialized] internal bool destroyed;
		string objName = "";
		public virtual string name { get { return objName; } set { objName = value; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b) {
			bool an = !a, bn = !b;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && !this); }
		public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (obj) Host.destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		public static void DontDestroyOnLoad(Object obj) {
			GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).gameObject : null);
			if (go) go.transform.root.gameObject.keep = true;
		}
		public static Object FindObjectOfType(Type type) {
			foreach (GameObject go in Host.objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public static Object Instantiate(Object original) { return Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return Clone(original, new KeyValuePair<Vector3, Quaternion>(position, rotation));
		}

		static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		static Object Clone(Object original, KeyValuePair<Vector3, Quaternion>? place) {
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (src == null) {
				// This stub makes a shallow copy of every field, [NonSerialized] ones too, with
				// references shared, where Unity copies only an object's serialized data.
				Object copy = (Object)memberwise.Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			Host.suspend++;
			GameObject root;
			try {
				root = CloneTree(src, map);
				foreach (var pair in map) if (!(pair.Key is GameObject) && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
				root.name = src.name + "(Clone)";
				root.transform.position = place.HasValue ? place.Value.Key : src.transform.position;
				root.transform.rotation = place.HasValue ? place.Value.Value : src.transform.rotation;
			} finally {
				Host.suspend--;
			}
			Host.RefreshTree(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map) {
			var go = new GameObject(src.name);
			go.activeFlag = src.activeFlag;
			map[src] = go;
			Transform st = src.transform, t = go.transform;
			map[st] = t;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			foreach (Component c in src.components)
				if (!(c is Transform) && c) {
					var n = (Component)Activator.CreateInstance(c.GetType(), true);
					n.go = go;
					go.components.Add(n);
					map[c] = n;
				}
			foreach (Transform child in st.children.ToArray())
				if (child) ((GameObject)CloneTree(child.gameObject, map)).transform.SetParent(t, false);
			return go;
		}

		// Copies the fields of every access level but [NonSerialized], readonly and delegate ones:
		// Unity objects re-pointed into the clone, arrays and lists copied, [Serializable] classes
		// deep-copied; other classes (dictionaries etc.) keep the clone's own initial value.
		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0) {
			// Unity copies a private field only when it carries [SerializeField], but this loop
			// takes private fields whether or not they have that attribute.
			for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					object v;
					if (CopyValue(f.GetValue(from), map, depth, out v)) f.SetValue(to, v);
				}
		}

		static bool CopyValue(object v, Dictionary<Object, Object> map, int depth, out object result) {
			result = v;
			// This stub copies structs whole, so a Unity object referenced inside one still points
			// at the original, where Unity re-points such references into the clone.
			if (v == null || v is string || v.GetType().IsValueType) return true;
			Object o = v as Object;
			if (!ReferenceEquals(o, null)) {
				Object m;
				if (map.TryGetValue(o, out m)) result = m;
				return true;
			}
			if (v is Delegate || depth > 7) return false;
			Type type = v.GetType();
			if (type.IsArray) {
				var src = (Array)v;
				var arr = Array.CreateInstance(type.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++) { object e; if (CopyValue(src.GetValue(i), map, depth + 1, out e)) arr.SetValue(e, i); }
				result = arr;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v) { object e; list.Add(CopyValue(item, map, depth + 1, out e) ? e : null); }
				result = list;
				return true;
			}
			if (!type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(object).Assembly || type.IsGenericType) return false;
			result = RuntimeHelpers.GetUninitializedObject(type);
			CopyFields(v, result, map, depth + 1);
			return true;
		}
	}

	public sealed class GameObject : Object {
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool keep, template;
		internal bool activeFlag = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			components.Add(new Transform { go = this });
			Host.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeFlag; } }
		public bool activeInHierarchy { get { Transform p = transform.parent; return activeFlag && !destroyed && (p == null || p.gameObject.activeInHierarchy); } }
		public void SetActive(bool value) {
			if (activeFlag == value) return;
			activeFlag = value;
			Host.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			Host.Refresh(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) {
			foreach (Component c in components) if (type.IsInstanceOfType(c) && c) return c;
			return null;
		}
		public T GetComponentInChildren<T>() {
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, bool inactive, List<T> list) {
			if (!go || (!inactive && !go.activeInHierarchy)) return;
			foreach (Component c in go.components) if (c is T && c) list.Add((T)(object)c);
			foreach (Transform child in go.transform.children.ToArray()) Collect(child.gameObject, inactive, list);
		}
		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.parent) {
				if (!t.gameObject.activeInHierarchy) continue;
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}
	}

	public class Component : Object {
		[NonSerialized] internal GameObject go;
		[NonSerialized] internal bool awoken, onEnabled, started;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component {
		bool enabledFlag = true;
		public bool enabled {
			get { return enabledFlag; }
			set { if (enabledFlag != value) { enabledFlag = value; Host.Refresh(this); } }
		}
	}
}
