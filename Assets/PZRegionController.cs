/*
 * Manages one map region. It places the player's avatar on the top unlocked node, tweens it toward
 * new nodes, and pins friend portraits to the nodes matching Facebook friend scores. Nodes are
 * matched by GameObject name against the level number as a string. Each level gets at most one
 * portrait, and later friends on that level are appended to its friendIds. While the region is
 * enabled, score changes rerun the portrait pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PZRegionController : MonoBehaviour {
	
	public dfTextureSprite AvatarSprite;
	/// <summary>
	/// Friend ids already placed in this region. A friend is added only when their level node is
	/// found here, so other friends are rechecked on every pass.
	/// </summary>
	private ArrayList friends = new ArrayList();
	/// <summary>
	/// Portrait per level, keyed by the level number as a string.
	/// </summary>
	private Dictionary<string,dfControl> levelPortraits = new Dictionary<string,dfControl>();
	
	public void MoveAvatarSpriteTo(Vector3 pos){
		// The avatar offset is added so the tween ends where Start would place the avatar on that
		// node.
		pos = pos + AvatarOffset();
		dfTweenVector3 tween = AvatarSprite.GetComponent<dfTweenVector3>();
		tween.StartValue = AvatarSprite.RelativePosition;
		tween.EndValue = pos;
		tween.Play();
	}
	
	/// <summary>
	/// Hands control back to the scroller, which swaps regions and decides what opens next.
	/// </summary>
	public void MoveEnded(){
		GetComponentInParent<PZMapScrollerController>().FinishAvatarUpdating();
	}
	
	public BFLevelNode GetNode(string nodeName){
		// Linear search over all nodes, inactive ones included, on every call.
		BFLevelNode[] nodes = GetComponentsInChildren<BFLevelNode>(true);
		foreach (BFLevelNode node in nodes){
			if (node.name.Equals(nodeName)) return node;
		}
		return null;
	}
	
	public void Start(){
		BFLevelNode node = GetNode(BFPlayer.Instance.topUnlockedLevel.ToString());
		if (node!=null){
			AvatarSprite.gameObject.SetActive(true);
			AvatarSprite.RelativePosition = node.RelativePosition + AvatarOffset();
		} else {
			// The avatar is hidden in regions that do not contain the top unlocked node.
			AvatarSprite.gameObject.SetActive(false);
		}
		LoadFriendsPictures();
	}
	
	
	public void OnEnable(){
		BFFacebook.SharedInstance.OnScoresChanged += LoadFriendsPictures;
	}
	public void OnDisable(){
		BFFacebook.SharedInstance.OnScoresChanged -= LoadFriendsPictures;
	}
	
	private void LoadFriendsPictures(){
		foreach (KeyValuePair<string,int> pair in BFFacebook.SharedInstance.friendScores){
			if (!friends.Contains(pair.Key)){
				string levelStr = pair.Value.ToString();
				BFLevelNode level = GetNode(levelStr);
				dfTextureSprite theSprite = GetComponent<dfTextureSprite>();
				if (level != null){
					dfControl levelPortait = levelPortraits.ContainsKey(levelStr) ? levelPortraits[levelStr] : null;
					if (levelPortait == null){
						GameObject original = Resources.Load<GameObject>("Regions/FriendAvatar");
						levelPortait = theSprite.AddPrefab(original);
						levelPortraits[levelStr] = levelPortait;
						levelPortait.GetComponent<BFFriendPortrait>().friendIds.Add(pair.Key);
						// Portraits are 75% of the avatar's size and sit one ZOrder below it.
						levelPortait.Size = AvatarSprite.Size * 0.75f;
						levelPortait.RelativePosition = level.RelativePosition + FriendAvatarOffset();
						levelPortait.ZOrder = AvatarSprite.ZOrder - 1;
					} else {
						levelPortait.GetComponent<BFFriendPortrait>().friendIds.Add(pair.Key);
					}
					friends.Add(pair.Key);
				}
			}
		}
	}
	
	public Vector3 AvatarOffset(){
		// Offset above and to the right of the node. For example, a 100x50 avatar gives (10, -80,
		// 0), and FriendAvatarOffset gives (10, -60, 0).
		return new Vector3(AvatarSprite.Width * 0.1f,-AvatarSprite.Height * 1.6f,0);
	}

	public Vector3 FriendAvatarOffset(){
		return new Vector3(AvatarSprite.Width * 0.1f,-AvatarSprite.Height * 1.6f * 0.75f,0);
	}
}
