// Stand-in for Daikon Forge GUI's input manager, minus its hit-testing (not DFGUI itself).
using UnityEngine;

/// <summary>
/// Host entry for the mouse's left button or one touch. The host hit-tests (the control under the
/// pointer, e.g. from GetAbsolutePosition and Size) and delivers:
///   dfInputManager.MouseDown(control, position) - OnMouseEnter if it was not hovered, then OnMouseDown;
///     ignored for a control that is not active, visible and enabled.
///   dfInputManager.MouseMove(control, position) - while pressed the move goes to the pressed control
///     (captured); otherwise to control (null: over none), with OnMouseLeave/OnMouseEnter as it changes.
///   dfInputManager.MouseUp(control, position) - OnMouseUp to the pressed control, then OnClick
///     (its "Click" bindings) if released over it and no move of this press was used (a drag that scrolled).
/// position: screen pixels, origin bottom-left, as Input.mousePosition. Down, move and up bubble up
/// the parent controls until a handler uses them.
/// </summary>
public static class dfInputManager {
	static dfControl hovered, pressed;
	static bool pressUsed;

	public static void MouseDown(dfControl control, Vector2 position) {
		if (control == null || !control.gameObject.activeInHierarchy || !control.IsVisible || !control.IsEnabled) return;
		hover(control, position);
		pressed = control;
		pressUsed = false;
		control.OnMouseDown(new dfMouseEventArgs(position));
	}

	public static void MouseMove(dfControl control, Vector2 position) {
		if (pressed != null) {
			dfMouseEventArgs a = new dfMouseEventArgs(position);
			pressed.OnMouseMove(a);
			pressUsed |= a.Used;
			return;
		}
		hover(control, position);
		if (control != null) control.OnMouseMove(new dfMouseEventArgs(position));
	}

	public static void MouseUp(dfControl control, Vector2 position) {
		dfControl p = pressed;
		pressed = null;
		if (p == null) return;
		p.OnMouseUp(new dfMouseEventArgs(position));
		if (control == p && !pressUsed && p.IsEnabled) p.OnClick(new dfMouseEventArgs(position));
	}

	static void hover(dfControl control, Vector2 position) {
		if (control == hovered) return;
		if (hovered != null) hovered.OnMouseLeave(new dfMouseEventArgs(position));
		hovered = control;
		if (control != null) control.OnMouseEnter(new dfMouseEventArgs(position));
	}
}
