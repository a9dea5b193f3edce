/*
 * Shows a badge and label with the Facebook request count, and hides both when the count is zero.
 * OnEnable refreshes immediately before subscribing, so the badge is correct as soon as it appears
 * and tracks changes until disabled.
 */
using UnityEngine;

public class PZRequestsCounter : MonoBehaviour {
	
	public dfSprite badgeSprite;
	public dfLabel theLabel;
	
	
	private void OnEnable (){
		OnRequestsChanged();
		BFFacebook.SharedInstance.OnRequestsChanged += OnRequestsChanged;
	}

	private void OnDisable (){
		BFFacebook.SharedInstance.OnRequestsChanged -= OnRequestsChanged;
	}
	
	private void OnRequestsChanged(){
		if (BFFacebook.SharedInstance.requests.Count > 0){
			theLabel.Text = BFFacebook.SharedInstance.requests.Count.ToString();
			badgeSprite.IsVisible = true;
			theLabel.IsVisible = true;
		} else {
			badgeSprite.IsVisible = false;
			theLabel.IsVisible = false;
		}
	}
}
