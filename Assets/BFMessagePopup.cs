using UnityEngine;

/// <summary>
/// A popup with a title, a message and one button that closes it.
/// </summary>
public class BFMessagePopup : MonoBehaviour {
	public dfLabel titleLabel;
	public dfLabel messageLabel;

	public string Title {
		get { return titleLabel.Text; }
		set { titleLabel.Text = value; }
	}

	public string Message {
		get { return messageLabel.Text; }
		set { messageLabel.Text = value; }
	}

	public void Close() {
		GetComponent<BFManagedControl>().ClosePanel();
	}
}
