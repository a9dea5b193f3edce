/*
 * Loads one asset of type T inside a coroutine. It first tries Resources, using the asset name
 * plus _HD or _SD. Only if that returns null does it download an asset bundle from a URL built
 * from the name and a platform suffix. The result is left in the public Obj field, which the
 * caller reads after the coroutine ends.
 */
using UnityEngine;
using System.Collections;

public class BFAssetBundleLoader {
	
	public Object Obj;
	public WWW download;
	private string urlFormat = "https://bundles.example/{0}_{1}.unity3d";
		
	private string platformSufixHD	= "Android_HD";
	private string platformSufixSD	= "Android_SD";
			
	
	public IEnumerator LoadBundle<T>(string assetName, int version)  where T:Object
	{
		
	    Obj = null;
	    string platformSufix = BFScenesManager.isHDDevice() ? platformSufixHD : platformSufixSD;
		string url = string.Format(urlFormat, assetName, platformSufix);
			
		Obj = (T)Resources.Load(assetName + (BFScenesManager.isHDDevice() ? "_HD" : "_SD"), typeof(T));
	      if (Obj == null)
	      {
	         // Repeats the request until it finishes without an error, and disposes the previous
	         // WWW before each new attempt.
	         do
	         {
	            if (download != null) download.Dispose();			
				
	            if(Caching.enabled) {
	                while (!Caching.ready)
	                    yield return null;
	                
	                download = WWW.LoadFromCacheOrDownload(url, version);				
	            } else {
					download = new WWW(url);
				}				
							         
	            yield return download;
	            if (download.error != null) Debug.Log(download.error);
	         } while (download.error != null);
			
	         AssetBundle assetBundle = download.assetBundle;
	         download.Dispose(); 
	         download = null;
	         Obj = assetBundle.Load(assetName, typeof(T));
	         // Passing false frees the bundle but keeps objects already loaded from it, so Obj
	         // stays usable.
	         assetBundle.Unload(false);
	      }	            
	}
		
}
