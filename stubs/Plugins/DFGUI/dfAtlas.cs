// Stand-in for Daikon Forge GUI's dfAtlas, a named set of sprites (not DFGUI itself).
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Sprites looked up by name; an unknown or empty name answers null. When Replacement is set, every
/// lookup goes to it, so controls holding this atlas show the replacement's sprites.
/// </summary>
public class dfAtlas : MonoBehaviour {
	[Serializable]
	public class ItemInfo {
		public string name;
		public Rect region;
	}

	public List<ItemInfo> Items = new List<ItemInfo>();
	public dfAtlas Replacement;

	public ItemInfo this[string key] {
		get {
			if (Replacement != null) return Replacement[key];
			if (string.IsNullOrEmpty(key)) return null;
			return Items.Find(i => i.name == key);
		}
	}
}
