// Stand-in for the Unity engine's immediate-mode GUI: GUI.Label, GUIStyle, TextAnchor (not Unity itself).
namespace UnityEngine {
	public enum TextAnchor { UpperLeft }

	public class GUIStyleState {
		public Color textColor = new Color(0, 0, 0);
	}

	public class GUIStyle {
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	// What OnGUI draws is kept in Host.GUIText for the frame.
	public static class GUI {
		public static void Label(Rect position, string text, GUIStyle style) { Host.GUIText.Add(text); }
	}
}
