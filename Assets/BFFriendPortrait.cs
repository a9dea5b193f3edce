using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A friend portrait on the map; it stands for every friend at that level, whose ids it gathers.
/// </summary>
public class BFFriendPortrait : MonoBehaviour {
	public List<string> friendIds = new List<string>();
}
