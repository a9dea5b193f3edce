using UnityEngine;
using System;
using BFObjectExtensions;

/// <summary>
/// One row of the requests list: the sender, the message and a box that selects the request.
/// </summary>
public class PZRequestCellController : MonoBehaviour {
	public dfLabel nameLabel;
	public dfLabel messageLabel;
	public dfCheckbox selectedCheckbox;

	public BFFacebookRequest request;

	public event Action checkboxChanged;

	public void UpdateWithRequest(BFFacebookRequest rqst) {
		request = rqst;
		nameLabel.Text = rqst.fromName;
		messageLabel.Text = rqst.message;
	}

	bool clicked;

	/// <summary>
	/// Bound by the scene to selectedCheckbox's Click, which the player alone raises, before the box flips.
	/// </summary>
	public void HandleCheckboxClicked() {
		clicked = true;
	}

	/// <summary>
	/// Bound by the scene to selectedCheckbox's CheckChanged: tells the list of the player's flips only.
	/// </summary>
	public void HandleCheckboxChanged() {
		if (!clicked) return;
		clicked = false;
		this.Changed(checkboxChanged);
	}
}
