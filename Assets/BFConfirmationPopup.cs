using UnityEngine;

/// <summary>
/// A popup asking the player to confirm; it closes, then runs the action of the button pressed.
/// </summary>
public class BFConfirmationPopup : BFMessagePopup {
	public System.Action onOk;
	public System.Action onCancel;

	public void Ok() {
		Close();
		if (onOk != null) onOk();
	}

	public void Cancel() {
		Close();
		if (onCancel != null) onCancel();
	}
}
