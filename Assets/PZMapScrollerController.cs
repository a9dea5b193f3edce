/*
 * Builds a scrolling level map from a sliding window of five region prefabs,
 * Region(currentRegion-4) to Region(currentRegion), with currentRegion kept between 5 and
 * LAST_REGION. Start loads the window, scales each region to the panel width, and shortly
 * afterwards scrolls to the player's current region. FixedUpdate swaps in higher-numbered regions
 * near the scroll top and lower-numbered ones near the threshold at the other end, through
 * coroutines that slide a loading panel and shift the scroll offset by the added height. The
 * public methods search nodes across all five regions to move the avatar, lock or unlock the top
 * node, and then open a level or send the "lvl_complete" content request.
 */
using UnityEngine;
using System.Collections;

public class PZMapScrollerController : MonoBehaviour {

	public dfPanel loadingPanel;
	public dfGUIManager guiManager;
	public GameObject fxNodeUnlock;

	/// <summary>
	/// Also serves as the cap for currentRegion, so Region7 is the highest region ever loaded.
	/// </summary>
	private static int LAST_REGION = 7;

	private dfControl region_A;
	private dfControl region_B;
	private dfControl region_C;
	private dfControl region_D;
	private dfControl region_E;
	/// <summary>
	/// Scroll y past which RegionDown starts: the sum of the five region heights, minus 100, minus
	/// the screen height. For example, five regions 1000 tall on a 960-high screen give 5000 - 100
	/// - 960 = 3940.
	/// </summary>
	private float yThreshold;
	/// <summary>
	/// True while a swap coroutine runs. FixedUpdate returns early, so only one swap can run at a
	/// time.
	/// </summary>
	private bool loadingRegions = false;
	private BFCustomScrollPanel sp;
	/// <summary>
	/// Number of the highest region in the window, held by region_E. Region_A holds
	/// currentRegion-4.
	/// </summary>
	private int currentRegion;

	void Start (){
		// The window is anchored two regions above the player's region and clamped to 5..7. For
		// example, level 40 is region 3, giving 5; level 1 gives 3, raised to 5; level 100 gives
		// 9, capped to 7.
		currentRegion = RegionForLevel(BFPlayer.Instance.currentLevel)+2;
		currentRegion = Mathf.Max(currentRegion,5);
		currentRegion = Mathf.Min(currentRegion,LAST_REGION);
		sp = GetComponent<BFCustomScrollPanel>();
		region_A = sp.AddPrefab(Resources.Load<GameObject>("Regions/Region"+(currentRegion-4)));
		region_B = sp.AddPrefab(Resources.Load<GameObject>("Regions/Region"+(currentRegion-3)));
		region_C = sp.AddPrefab(Resources.Load<GameObject>("Regions/Region"+(currentRegion-2)));
		region_D = sp.AddPrefab(Resources.Load<GameObject>("Regions/Region"+(currentRegion-1)));
		region_E = sp.AddPrefab(Resources.Load<GameObject>("Regions/Region"+(currentRegion)));
		// ZOrder falls from region_A (4) to region_E (0). RegionUp inserts higher regions at
		// ZOrder 0, and RegionDown inserts lower ones at 5 and 6.
		region_A.ZOrder = 4;
		region_B.ZOrder = 3;
		region_C.ZOrder = 2;
		region_D.ZOrder = 1;
		region_E.ZOrder = 0;
		// Scaling must happen before yThreshold is computed, because the threshold sums the scaled
		// heights.
		FixSizeAndPositionsFor(region_A);
		FixSizeAndPositionsFor(region_B);
		FixSizeAndPositionsFor(region_C);
		FixSizeAndPositionsFor(region_D);
		FixSizeAndPositionsFor(region_E);
		yThreshold = region_A.Height + region_B.Height + region_C.Height + region_D.Height + region_E.Height - 100f - BFScenesManager.SharedInstance.guiManager.GetScreenSize().y;
		// Seeding with the current top level means UpdateAvatarPosition only tweens once the top
		// level changes later.
		lastUnlockedNode = BFPlayer.Instance.topUnlockedLevel;
		// The loading panel stays up until this delayed call sets the scroll and hides it.
		Invoke("FixScrollPos",0.05f);
	}

	/// <summary>
	/// Each branch sets the scroll offset for the player's region inside the window. For example,
	/// region 1 (window Region1..5) uses region_A to region_D heights, region 6 uses region_A
	/// alone, region 7 uses 0, and regions 3 to 5 or 8 fall to region_A plus region_B.
	/// </summary>
	private void FixScrollPos(){
		int region = RegionForLevel(BFPlayer.Instance.currentLevel);
		if (region == 1){
			sp.ScrollPosition = new Vector2(sp.ScrollPosition.x, 	region_A.Height + 
																	region_B.Height +
																	region_C.Height +
																	region_D.Height);
		} else if (region == 2){
			sp.ScrollPosition = new Vector2(sp.ScrollPosition.x, 	region_A.Height + 
																	region_B.Height +
																	region_C.Height);
		} else if (region == LAST_REGION-1){
			sp.ScrollPosition = new Vector2(sp.ScrollPosition.x, 	region_A.Height);
		} else if (region == LAST_REGION){
			sp.ScrollPosition = new Vector2(sp.ScrollPosition.x, 	0);
		} else {
			sp.ScrollPosition = new Vector2(sp.ScrollPosition.x, 	region_A.Height + 
																	region_B.Height);
		}
		loadingPanel.gameObject.SetActive(false);
	}

	void FixedUpdate () {
		// At a scroll of exactly 0 nothing below runs, including the node visibility pass.
		if (sp.ScrollPosition.y == 0 || loadingRegions) return;

		// Within 100 of the top, and only while a higher region exists. At currentRegion 7, no
		// upward load starts.
		if (sp.ScrollPosition.y < 100 && currentRegion < LAST_REGION){
			loadingRegions = true;
			loadingPanel.gameObject.SetActive(true);
			StartCoroutine(RegionUp());
		} else if (sp.ScrollPosition.y > yThreshold && currentRegion > 5){
			loadingRegions = true;
			loadingPanel.gameObject.SetActive(true);
			StartCoroutine(RegionDown());
		}

		// Label Shadow stuff
		float relY = region_A.RelativePosition.y;
		foreach(BFLevelNode node in region_A.GetComponentsInChildren<BFLevelNode>(true)){
			node.CheckVisibility(relY);
		}
		relY = region_B.RelativePosition.y;
		foreach(BFLevelNode node in region_B.GetComponentsInChildren<BFLevelNode>(true)){
			node.CheckVisibility(relY);
		}
		relY = region_C.RelativePosition.y;
		foreach(BFLevelNode node in region_C.GetComponentsInChildren<BFLevelNode>(true)){
			node.CheckVisibility(relY);
		}
		relY = region_D.RelativePosition.y;
		foreach(BFLevelNode node in region_D.GetComponentsInChildren<BFLevelNode>(true)){
			node.CheckVisibility(relY);
		}
		relY = region_E.RelativePosition.y;
		foreach(BFLevelNode node in region_E.GetComponentsInChildren<BFLevelNode>(true)){
			node.CheckVisibility(relY);
		}
	}

	private void FixSizeAndPositionsFor(dfControl region){
		// Height is scaled by the width ratio and floored, using the old width, before the width
		// is overwritten. For example, a 640x2000 region in a 480-wide panel becomes 480x1500.
		// Nodes store their positions after resizing; only active nodes are visited.
		region.Height = Mathf.Floor(sp.Width / region.Width * region.Height);
		region.Width = sp.Width;
		foreach (BFLevelNode node in region.GetComponentsInChildren<BFLevelNode>()){
			node.StoreRelativePosition();
		}
	}

	/// <summary>
	/// Slides the loading panel down from above, waits 0.3s, then moves the window up by two
	/// regions. The new regions are loaded asynchronously and the same number are dropped from the
	/// region_A end. For example, 5 to 7 loads Region6 and Region7 and drops Region1 and Region2; 6
	/// to 8 is capped to 7, so only Region7 is loaded and Region2 is dropped.
	/// </summary>
	IEnumerator RegionUp(){
		dfTweenVector3 tween = loadingPanel.GetComponent<dfTweenVector3>();
		tween.StartValue = new Vector3(0, -loadingPanel.Height,0);
		tween.EndValue = new Vector3(0,0,0);
		tween.Play();
		yield return new WaitForSeconds(0.3f);

		currentRegion += 2;
		if (currentRegion > LAST_REGION){
			currentRegion = LAST_REGION;
			ResourceRequest request = Resources.LoadAsync("Regions/Region"+currentRegion);
			yield return request;
			dfControl region = sp.AddPrefab(request.asset as GameObject);
			region.ZOrder = 0;
			FixSizeAndPositionsFor(region);
			sp.RemoveControl(region_A);
			Destroy(region_A.gameObject);
			region_A = region_B;
			region_B = region_C;
			region_C = region_D;
			region_D = region_E;
			region_E = region;
			// The scroll offset grows by the inserted height so the same content stays in view.
			sp.ScrollPosition = new Vector2(sp.ScrollPosition.x, sp.ScrollPosition.y + region.Height);
		} else {
			ResourceRequest request = Resources.LoadAsync("Regions/Region"+(currentRegion-1));
			yield return request;
			dfControl region = sp.AddPrefab(request.asset as GameObject);
			ResourceRequest request2 = Resources.LoadAsync("Regions/Region"+currentRegion);
			yield return request2;
			dfControl region2 = sp.AddPrefab(request2.asset as GameObject);
			region.ZOrder = 0;
			region2.ZOrder = 0;
			FixSizeAndPositionsFor(region);
			FixSizeAndPositionsFor(region2);
			sp.RemoveControl(region_A);
			Destroy(region_A.gameObject);
			sp.RemoveControl(region_B);
			Destroy(region_B.gameObject);
			region_A = region_C;
			region_B = region_D;
			region_C = region_E;
			region_D = region;
			region_E = region2;
			sp.ScrollPosition = new Vector2(sp.ScrollPosition.x, sp.ScrollPosition.y + region.Height + region2.Height);
		}
		// The threshold is recomputed because the window now holds different heights.
		sp.FixStartPos();
		yThreshold = region_A.Height + region_B.Height + region_C.Height + region_D.Height + region_E.Height - 100f - BFScenesManager.SharedInstance.guiManager.GetScreenSize().y;
		// One frame passes before loadingRegions clears and the panel slides back out over 0.3s.
		yield return 0;
		
		loadingRegions = false;
		yield return new WaitForSeconds(0.3f);
		tween.EndValue = new Vector3(0, -loadingPanel.Height,0);
		tween.StartValue = new Vector3(0,0,0);
		tween.Play();
		yield return new WaitForSeconds(0.3f);
		loadingPanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// The mirror of RegionUp, with the loading panel sliding up from the bottom edge of the scroll
	/// panel. The window moves down two regions, drops region_D and region_E, and adds regions at
	/// ZOrder 5 and 6. For example, 7 to 5 loads Region2 and Region1; 6 to 4 is raised to 5, so
	/// only Region1 is loaded and Region6 is dropped.
	/// </summary>
	IEnumerator RegionDown(){
		dfTweenVector3 tween = loadingPanel.GetComponent<dfTweenVector3>();
		tween.StartValue = new Vector3(0, sp.Height ,0);
		tween.EndValue = new Vector3(0, sp.Height - loadingPanel.Height,0);
		tween.Play();
		yield return new WaitForSeconds(0.3f);
		
		currentRegion -= 2;
		if (currentRegion < 5){
			currentRegion = 5;
			ResourceRequest request = Resources.LoadAsync("Regions/Region"+(currentRegion-4));
			yield return request;
			dfControl region = sp.AddPrefab(request.asset as GameObject);
			region.ZOrder = 5;
			FixSizeAndPositionsFor(region);
			sp.RemoveControl(region_E);
			Destroy(region_E.gameObject);
			region_E = region_D;
			region_D = region_C;
			region_C = region_B;
			region_B = region_A;
			region_A = region;
			// The scroll offset shrinks by the height added at the region_A end.
			sp.ScrollPosition = new Vector2(sp.ScrollPosition.x, sp.ScrollPosition.y-region.Height);
		} else {
			ResourceRequest request = Resources.LoadAsync("Regions/Region"+(currentRegion-3));
			yield return request;
			dfControl region = sp.AddPrefab(request.asset as GameObject);
			ResourceRequest request2 = Resources.LoadAsync("Regions/Region"+(currentRegion-4));
			yield return request2;
			dfControl region2 = sp.AddPrefab(request2.asset as GameObject);
			region.ZOrder = 5;
			region2.ZOrder = 6;
			FixSizeAndPositionsFor(region);
			FixSizeAndPositionsFor(region2);
			sp.RemoveControl(region_D);
			Destroy(region_D.gameObject);
			sp.RemoveControl(region_E);
			Destroy(region_E.gameObject);
			region_E = region_C;
			region_D = region_B;
			region_C = region_A;
			region_B = region;
			region_A = region2;
			sp.ScrollPosition = new Vector2(sp.ScrollPosition.x, sp.ScrollPosition.y-region.Height-region2.Height);
		}
		sp.FixStartPos();
		yThreshold = region_A.Height + region_B.Height + region_C.Height + region_D.Height + region_E.Height - 100f - BFScenesManager.SharedInstance.guiManager.GetScreenSize().y;
		yield return 0;
		
		loadingRegions = false;
		yield return new WaitForSeconds(0.3f);
		tween.EndValue = new Vector3(0, sp.Height ,0);
		tween.StartValue = new Vector3(0, sp.Height - loadingPanel.Height,0);
		tween.Play();
		yield return new WaitForSeconds(0.3f);
		loadingPanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Maps a level number to a region by fixed upper bounds. For example, level 50 gives 4 and
	/// level 110 gives 8, which Start caps through currentRegion and FixScrollPos sends to its
	/// default branch. Levels above 115 give 1.
	/// </summary>
	private int RegionForLevel(int lvl){
		if (lvl <= 16) return 1;
		if (lvl <= 35) return 2;
		if (lvl <= 48) return 3;
		if (lvl <= 61) return 4;
		if (lvl <= 77) return 5;
		if (lvl <= 94) return 6;
		if (lvl <= 105) return 7;
		if (lvl <= 115) return 8;
		return 1;
	}

	/// <summary>
	/// The top unlocked level that the avatar was last moved for.
	/// </summary>
	private int lastUnlockedNode = 0;
	/// <summary>
	/// If the top level is unchanged, this finishes straight away. Otherwise it tweens the avatar
	/// in each region where it is visible toward the new node. PZRegionController.MoveEnded then
	/// calls FinishAvatarUpdating.
	/// </summary>
	public void UpdateAvatarPosition(){
		int topLevel = BFPlayer.Instance.topUnlockedLevel;
		if (lastUnlockedNode == topLevel) {
			FinishAvatarUpdating();
			return;
		}
		lastUnlockedNode = topLevel;
		string nodeName = (topLevel).ToString();
		Vector3 pos =  AbsoluteNodePos(nodeName);
		// Vector3.zero is what AbsoluteNodePos returns when no region holds the node.
		if (pos.Equals(Vector3.zero)){ // End of map, node not found
			BFScenesManager.SharedInstance.OpenNoMoreNodes();
			PZMapController mapScene = BFScenesManager.SharedInstance.GetControl("Map").GetComponent<PZMapController>();
			mapScene.autoEnterNextNode = false;
		} else {
			dfControl[] regions = {region_A,region_B,region_C,region_D,region_E};
			foreach(dfControl child in regions){
				PZRegionController region = child.GetComponent<PZRegionController>();
				if (region.AvatarSprite.gameObject.activeSelf){
					// The absolute position is turned back into region-local coordinates by
					// subtracting that region's sprite position.
					region.MoveAvatarSpriteTo(pos - region.GetComponent<dfTextureSprite>().RelativePosition);
				}
			}
		}
	}

	/// <summary>
	/// Flags the top unlocked node in whichever region holds it and invalidates it so it redraws.
	/// FinishAvatarUpdating later clears the flag with an unlock effect.
	/// </summary>
	public void TemporalLockNode(){
		string nodeName = BFPlayer.Instance.topUnlockedLevel.ToString();
		dfControl[] regions = {region_A,region_B,region_C,region_D,region_E};
		foreach(dfControl child in regions){
			PZRegionController region = child.GetComponent<PZRegionController>();
			BFLevelNode node = region.GetNode(nodeName);
			if (node != null){
				node.temporalLock = true;
				node.Invalidate();
			}
		}
	}

	/// <summary>
	/// Regions are searched from region_A to region_E, and the first match wins. The node's
	/// region-local position is added to its region's position.
	/// </summary>
	public Vector3 AbsoluteNodePos(string nodeName){
		dfControl[] regions = {region_A,region_B,region_C,region_D,region_E};
		foreach(dfControl child in regions){
			PZRegionController region = child.GetComponent<PZRegionController>();
			BFLevelNode node = region.GetNode(nodeName);
			if (node != null){
				return node.RelativePosition + region.GetComponent<dfTextureSprite>().RelativePosition;
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// The old region is the last one with a visible avatar, and the new region is the first one
	/// containing the top node. The avatar switches to the new region only when both are found. A
	/// temporarily locked node is then unlocked with particles and sound, after which the code
	/// opens the cloud popup, auto-opens that node, or simply sends the content request.
	/// </summary>
	public void FinishAvatarUpdating(){
		int topLevel = BFPlayer.Instance.topUnlockedLevel;
		string nodeName = (topLevel).ToString();
		dfControl[] regions = {region_A,region_B,region_C,region_D,region_E};
		PZRegionController oldRegion = null, newRegion = null;
		BFLevelNode node = null;
		Vector3 pos = Vector3.zero;
		foreach(dfControl child in regions){
			PZRegionController region = child.GetComponent<PZRegionController>();
			if (region.AvatarSprite.gameObject.activeSelf){
				oldRegion = region;
			}
			if (node == null){
				node = region.GetNode(nodeName);
				if (node != null){
					newRegion = region;
					pos = node.RelativePosition;
				}
			}
		}
		if (oldRegion != null && newRegion != null){
			oldRegion.AvatarSprite.gameObject.SetActive(false);
			newRegion.AvatarSprite.gameObject.SetActive(true);
			newRegion.AvatarSprite.RelativePosition = pos + newRegion.AvatarOffset();

			if (node != null && node.temporalLock){
				node.temporalLock = false;
				// The effect is parented beside the node at its position and destroyed after 1
				// second.
				GameObject fx = Instantiate(fxNodeUnlock) as GameObject;
				fx.transform.parent = node.transform.parent;
				fx.transform.position = node.transform.position;
				fx.GetComponent<ParticleSystem>().Play();
				Destroy(fx,1f);
				node.Invalidate();
				PlayUnlockSfx();
				PZMapController mapScene = BFScenesManager.SharedInstance.GetControl("Map").GetComponent<PZMapController>();
				if (BFScenesManager.SharedInstance.OpenCloudOnGameEnd){
					mapScene.autoEnterNextNode = false;
					BFScenesManager.SharedInstance.OpenCloudConfirmationPopup();
				} else if (mapScene.autoEnterNextNode){
					mapScene.autoEnterNextNode = false;
					node.OpenLevelStart();
					Playhaven.sendContentRequest("lvl_complete",false,true,null);
					return;
				}
				// On the unlock path the content request is sent after the cloud popup too.
				Playhaven.sendContentRequest("lvl_complete",false,true,null);
				return;
			}
		}
		// Fallback when no unlock happened. Auto-entry here opens currentLevel+1 rather than the
		// top node. The request is skipped after the cloud popup, or when that node is in none of
		// the five regions.
		PZMapController mapScene2 = BFScenesManager.SharedInstance.GetControl("Map").GetComponent<PZMapController>();
		if (BFScenesManager.SharedInstance.OpenCloudOnGameEnd){
			mapScene2.autoEnterNextNode = false;
			BFScenesManager.SharedInstance.OpenCloudConfirmationPopup();
		} else if (mapScene2.autoEnterNextNode){
			mapScene2.autoEnterNextNode = false;
			nodeName = (BFPlayer.Instance.currentLevel+1).ToString();
			foreach(dfControl child in regions){
				PZRegionController region = child.GetComponent<PZRegionController>();
				node = region.GetNode(nodeName);
				if (node!=null){
					node.OpenLevelStart();
					Playhaven.sendContentRequest("lvl_complete",false,true,null);
					return;
				}
			}
		} else {
			Playhaven.sendContentRequest("lvl_complete",false,true,null);
		}
	}

	/// <summary>
	/// Adds a temporary AudioSource, removed after 2 seconds, with volume 0 when sounds are off.
	/// </summary>
	private void PlayUnlockSfx(){
		AudioClip unlockSound = (AudioClip) Resources.Load("SFX/node_unlock", typeof(AudioClip));
		AudioSource component = gameObject.AddComponent<AudioSource>();
		component.playOnAwake = false;
		component.clip = unlockSound;
		component.volume = (BFPlayer.Instance.soundsEnabled ? 1f : 0f);
		component.Play();
		Destroy(component, 2f);
	}
}
