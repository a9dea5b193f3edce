using UnityEngine;

/// <summary>
/// Loads MainMapScene as soon as this object starts.
/// </summary>
public class PZMoveToMain : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Application.LoadLevel("MainMapScene");
	}
}
