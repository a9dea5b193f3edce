using UnityEngine;

/// <summary>
/// A popup asking the player to confirm; it closes, then runs the action of the button pressed.
/// </summary>
public class BFConfirmationPopup : MonoBehaviour {
	public dfLabel titleLabel;
	public dfLabel messageLabel;

	public System.Action onOk;
	public System.Action onCancel;

	public string Title {
		get { return titleLabel.Text; }
		set { titleLabel.Text = value; }
	}

	public string Message {
		get { return messageLabel.Text; }
		set { messageLabel.Text = value; }
	}

	public void Ok() {
		GetComponent<BFManagedControl>().ClosePanel();
		if (onOk != null) onOk();
	}

	public void Cancel() {
		GetComponent<BFManagedControl>().ClosePanel();
		if (onCancel != null) onCancel();
	}
}
