/*
 * Loads each listed asset bundle in turn, one loader at a time, and drives a progress bar as it
 * goes. A bundle that comes back with no object marks the pass as incomplete, and the whole pass
 * then runs again. Once a pass loads everything, the main map scene is loaded.
 */
using UnityEngine;
using System.Collections;

public class PZDownloadingController : MonoBehaviour {
	BFAssetBundleLoader assetBundleLoader; 

	private class AssetNameVersion {
		public string name;
		public int version;
		public AssetNameVersion(string _name, int _version) {
			name = _name;
			version = _version;
		}
	}

	System.Collections.ArrayList downloadList;
	bool missingFiles = false;
	public dfProgressBar progressBar; 
	int progress;

	void Start () {
		downloadList = new System.Collections.ArrayList();
		StartCoroutine(Download ());
	}

	void FixedUpdate() {
		if (assetBundleLoader != null) {
			// Adds the running bundle's partial progress to the finished count. For example, 2
			// done plus 0.5 of the third, over 4 bundles, gives 0.625.
			progressBar.Value = (progress +assetBundleLoader.download.progress) / downloadList.Count;
		}
	}

	IEnumerator Download () {
		missingFiles = false;
		progress = 0;
		foreach (AssetNameVersion nv in downloadList) {
			assetBundleLoader = new BFAssetBundleLoader();

			yield return StartCoroutine(assetBundleLoader.LoadBundle<Object>(nv.name, nv.version));

			if (assetBundleLoader.Obj == null) {
				missingFiles = true;
			} else {
				progress++;
				progressBar.Value = ((float)progress)/((float)downloadList.Count);
			}
		}

		// Cleared so FixedUpdate stops reading a finished loader.
		assetBundleLoader = null;

		// A failure restarts from the first entry with progress reset, so bundles that already
		// loaded are requested again.
		if (missingFiles) {
			StartCoroutine(Download());
		} else {
			Application.LoadLevel("MainMapScene");

		}
	}
}
