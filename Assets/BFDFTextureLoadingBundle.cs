/*
 * Each time the object is enabled, fills the attached dfTextureSprite's Texture from a Sprite
 * loaded through BFAssetBundleLoader. It uses an instantiated copy of that Sprite.
 */
using UnityEngine;
using System.Collections;

public class BFDFTextureLoadingBundle : MonoBehaviour {
		
	public int version = 1;
	public string assetName = "MyPrefab";
	
   	private Sprite ObjInstance;
	
	void OnEnable() {
			
		StartCoroutine(Download());
	}
	
	IEnumerator Download()
	{
			
		// Returning early when a texture is already set means a repeated OnEnable does not load it
		// again.
		if(this.GetComponent<dfTextureSprite>().Texture != null) {
			yield break;
		}
		
		BFAssetBundleLoader assetBundleLoader = new BFAssetBundleLoader();
		yield return StartCoroutine( assetBundleLoader.LoadBundle<Sprite>( assetName, version ) );
		
		if(assetBundleLoader.Obj != null)
		{			
			ObjInstance = (Sprite)Instantiate(assetBundleLoader.Obj);	 
			((dfTextureSprite)GetComponent(typeof(dfTextureSprite))).Texture = ObjInstance.texture;	

		}

	}
		
}
