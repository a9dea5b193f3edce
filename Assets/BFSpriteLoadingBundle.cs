/*
 * On start, loads a Sprite named by assetName through BFAssetBundleLoader. If one is found, an
 * instantiated copy is assigned to this object's SpriteRenderer.
 */
using UnityEngine;
using System.Collections;

public class BFSpriteLoadingBundle : MonoBehaviour {
			
	public int version = 1;
	public string assetName = "MyPrefab";
	
   	private Sprite ObjInstance;
	
	void Start()
	{
		StartCoroutine(Download());
	}
	
	IEnumerator Download()
	{
		BFAssetBundleLoader assetBundleLoader = new BFAssetBundleLoader();
		yield return StartCoroutine( assetBundleLoader.LoadBundle<Sprite>( assetName, version ) );
		
		if(assetBundleLoader.Obj != null)
		{			
			ObjInstance = (Sprite)Instantiate(assetBundleLoader.Obj);	 
			((SpriteRenderer)GetComponent(typeof(SpriteRenderer))).sprite = ObjInstance;						
		}
			
	}
		
}
