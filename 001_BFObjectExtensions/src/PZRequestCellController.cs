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

	/// <summary>
	/// Bound by the scene to selectedCheckbox's Click, which the player alone raises.
	/// </summary>
	public void HandleCheckboxChanged() {
		this.Changed(checkboxChanged);
	}
}
