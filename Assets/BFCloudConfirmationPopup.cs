using UnityEngine;

/// <summary>
/// Asked when the cloud copy of the progress differs from this device's: the player takes the
/// cloud copy, or keeps the local one, which then overwrites the cloud copy.
/// </summary>
public class BFCloudConfirmationPopup : MonoBehaviour {
	public System.Action onClose;

	public void UseCloud() {
		BFPlayer cloudPlayer = BFSingleton<PZGameDataSaver>.Instance.loadFromCloud();
		if (cloudPlayer != null) {
			BFPlayer.Instance.CopyInformationFrom(cloudPlayer);
			BFPlayer.Instance.save();
		}
		Close();
	}

	public void UseLocal() {
		BFCloud.SharedInstance.save(BFPlayer.Instance);
		Close();
	}

	/// <summary>
	/// A prompt deferred until the end of a level has now been answered.
	/// </summary>
	private void Close() {
		BFScenesManager.SharedInstance.OpenCloudOnGameEnd = false;
		GetComponent<BFManagedControl>().ClosePanel();
		if (onClose != null) onClose();
	}
}
