/*
 * On start, loads a dfAtlas named by assetName through BFAssetBundleLoader. If one is found, an
 * instantiated copy becomes ReplacedAtlas.Replacement, and then dfGUIManager.RefreshAll(true) is
 * called.
 */
using UnityEngine;
using System.Collections;

public class BFAtlasLoadingBundle : MonoBehaviour {
		
	public int version = 1;
	public string assetName = "MyPrefab";
	
   	private dfAtlas ObjInstance;
	public dfAtlas ReplacedAtlas;
	
	void Start()
	{
		StartCoroutine(Download());
	}
	
	IEnumerator Download()
	{
		BFAssetBundleLoader assetBundleLoader = new BFAssetBundleLoader();
		yield return StartCoroutine( assetBundleLoader.LoadBundle<dfAtlas>( assetName, version ) );
		
		if(assetBundleLoader.Obj != null)
		{			
			ObjInstance = (dfAtlas)Instantiate(assetBundleLoader.Obj);	 
			ReplacedAtlas.Replacement = ObjInstance;
			
			dfGUIManager.RefreshAll(true);			
		}
	}	
}
