/*
 * Shows "Version " followed by the current bundle version on this object's label when it starts.
 */
using UnityEngine;

public class PZBundleVersionLabel : MonoBehaviour {
	void Start () {
		var bundleVersion = new CurrentBundleVersion();

		this.GetComponent<dfLabel>().Text = "Version " + bundleVersion.version;
	}
}
