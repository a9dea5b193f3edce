/*
 * Connects a BFStore's events to popups and coin rewards. OnEnable subscribes the handlers and
 * starts a connection if the store is offline, and OnDisable removes the same handlers. A
 * completed purchase shows a localized message, plays a coin sound and credits coins by product
 * id. A cancelled purchase or a failed connection only shows a popup.
 */
using UnityEngine;

public class PZStoreDelegate : MonoBehaviour
{
	public BFStore Store;
	
	public PZStoreDelegate()
	{
		
	}
	
	
	public void OnEnable()
	{
		// Pairing these with the removals in OnDisable stops repeated enables from stacking
		// duplicate handlers. Store must be assigned before enable.
		Store.OnStoreDidConnect+=HandleOnStoreLoaded;
		Store.OnStoreDidFailToConnect+=HandleOnStoreFailedToLoad;
		Store.OnStoreDidCompletePurchase+=HandleOnStorePurchaseSucceeded;
		Store.OnStoreDidCancelPurchase+= HandleOnStorePurchaseFailed;
		
		// Attempt to connect to the store if not connected yet
		if(!Store.IsOnline())
		{
			Store.Connect();
		}
	
	}
	
	public void OnDisable()
	{
		Store.OnStoreDidConnect-=HandleOnStoreLoaded;
		Store.OnStoreDidFailToConnect-=HandleOnStoreFailedToLoad;
		Store.OnStoreDidCompletePurchase-=HandleOnStorePurchaseSucceeded;
		Store.OnStoreDidCancelPurchase-= HandleOnStorePurchaseFailed;
	}
	
	private void HandleOnStorePurchaseFailed(PurchasableItem obj)
	{
		// This runs on OnStoreDidCancelPurchase, so a user cancel is reported as a failure.
		BFScenesManager.SharedInstance.OpenMessagePopup( Language.Get("PopupStoreTitle"), Language.Get("PurchaseFailed") +" "+ Language.Get(obj.Id));
	}

		private void HandleOnStorePurchaseSucceeded(PurchasableItem obj)
	{
			BFScenesManager.SharedInstance.OpenMessagePopup( Language.Get("PopupStoreTitle"), Language.Get("PurchaseSucceeded") + " "+ Language.Get(obj.Id));		
			PlayPurchaseSfx();
			
			// Ids must match exactly. Any other id still gets the popup and sound but no coins.
			if(obj.Id.Equals("com.evvoto.puzzlepop.starter"))
			{
				BFPlayer.Instance.receiveCoins(40);
			}
			else if (obj.Id.Equals("com.evvoto.puzzlepop.value")) 
			{
				BFPlayer.Instance.receiveCoins(130);
			}
			else if (obj.Id.Equals("com.evvoto.puzzlepop.veteran")) 
			{
				BFPlayer.Instance.receiveCoins(242);;				
			}
			else if (obj.Id.Equals("com.evvoto.puzzlepop.elite")) 
			{
				BFPlayer.Instance.receiveCoins(548);
			}
			else if (obj.Id.Equals("com.evvoto.puzzlepop.best")) 
			{
				BFPlayer.Instance.receiveCoins(1250);
			}
	}
	
		private void HandleOnStoreFailedToLoad()
	{
		BFScenesManager.SharedInstance.OpenMessagePopup( Language.Get("PopupStoreTitle"), Language.Get("StoreFail"));		
	}

	private void HandleOnStoreLoaded()
	{
		
	}
	
	private void PlayPurchaseSfx()
	{
		
		AudioClip clip = (AudioClip)Resources.Load("SFX/coin", typeof(AudioClip));
		// Each call adds its own AudioSource and destroys it after two seconds, so overlapping
		// purchases each play.
		AudioSource coinSource = gameObject.AddComponent<AudioSource>();
		coinSource.playOnAwake = false;
		coinSource.clip = clip;
		// With sounds off the clip still plays, but at volume 0.
		coinSource.volume = BFPlayer.Instance.soundsEnabled?1:0;
		coinSource.Play();
		Destroy(coinSource, 2f);
		       	
	}
}
