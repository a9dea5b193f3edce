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
///     (its Click event) if released over it and no move of this press was used (a drag that scrolled).
/// position: screen pixels, origin bottom-left, as Input.mousePosition. touch: true sends
/// dfTouchEventArgs. Down, move and up bubble up the parent controls until a handler uses them.
/// </summary>
public static class dfInputManager {
	static dfControl hovered, pressed;
	static bool pressUsed;

	public static void MouseDown(dfControl control, Vector2 position, bool touch = false) {
		if (control == null || !control.gameObject.activeInHierarchy || !control.IsVisible || !control.IsEnabled) return;
		hover(control, position, touch);
		pressed = control;
		pressUsed = false;
		control.OnMouseDown(args(control, position, touch));
	}

	public static void MouseMove(dfControl control, Vector2 position, bool touch = false) {
		if (pressed != null) {
			dfMouseEventArgs a = args(pressed, position, touch);
			pressed.OnMouseMove(a);
			pressUsed |= a.Used;
			return;
		}
		hover(control, position, touch);
		if (control != null) control.OnMouseMove(args(control, position, touch));
	}

	public static void MouseUp(dfControl control, Vector2 position, bool touch = false) {
		dfControl p = pressed;
		pressed = null;
		if (p == null) return;
		p.OnMouseUp(args(p, position, touch));
		if (control == p && !pressUsed && p.IsEnabled) p.OnClick(args(p, position, touch));
	}

	static void hover(dfControl control, Vector2 position, bool touch) {
		if (control == hovered) return;
		if (hovered != null) hovered.OnMouseLeave(args(hovered, position, touch));
		hovered = control;
		if (control != null) control.OnMouseEnter(args(control, position, touch));
	}

	static dfMouseEventArgs args(dfControl source, Vector2 position, bool touch) {
		return touch ? new dfTouchEventArgs(source, position) : new dfMouseEventArgs(source, position);
	}
}
