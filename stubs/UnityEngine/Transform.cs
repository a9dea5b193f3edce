// Stand-in for the Unity engine's Transform (not Unity itself).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// World position, rotation and scale are derived from the parent chain on every read;
	/// SetParent moves the transform between child lists and can keep its world placement.
	/// </summary>
	public class Transform : Component, IEnumerable {
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		[NonSerialized] Transform parentT;
		[NonSerialized] internal List<Transform> children = new List<Transform>();

		public Vector3 position {
			get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		/// <summary>
		/// An axis-wise product that ignores parent rotation, unlike Unity's lossyScale.
		/// </summary>
		public Vector3 lossyScale { get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 s = lossyScale, q = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(Div(q.x, s.x), Div(q.y, s.y), Div(q.z, s.z));
		}
		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		// About the transform's own axes.
		public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		public Transform root { get { return parentT == null ? this : parentT.root; } }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public void SetParent(Transform p, bool worldPositionStays) {
			for (Transform t = p; t != null; t = t.parentT) if (t == this) throw new ArgumentException("A transform can't be its own ancestor.");
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) {
				p.children.Add(this);
				if (p.gameObject.template) Host.MarkTemplate(gameObject);
			}
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Host.RefreshTree(gameObject);
		}
	}
}
