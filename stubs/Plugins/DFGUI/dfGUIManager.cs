// Stand-in for Daikon Forge GUI's dfGUIManager, the root of a GUI (not DFGUI itself).
using UnityEngine;

/// <summary>
/// Root of the controls below it. The GUI is pixel-perfect: one GUI unit is one screen pixel.
/// </summary>
public class dfGUIManager : MonoBehaviour {
	[SerializeField] protected Camera renderCamera;

	public Camera RenderCamera { get { return renderCamera; } set { renderCamera = value; } }

	public Vector2 GetScreenSize() {
		return new Vector2(Screen.width, Screen.height);
	}

	/// <summary>Invalidates every control of the GUI, so layouts follow changed sizes, sprites and atlases.</summary>
	public static void RefreshAll(bool force) {
		dfGUIManager manager = (dfGUIManager)FindObjectOfType(typeof(dfGUIManager));
		if (manager == null) return;
		foreach (dfControl control in manager.GetComponentsInChildren<dfControl>(true)) control.Invalidate();
	}
}
