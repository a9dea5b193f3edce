/*
 * Wraps the Unibill billing library in a persistent scene object. It relays the library's static
 * callbacks as its own events, forwards connect, purchase and restore requests, and records
 * analytics for purchase outcomes and restores. Callers reach it through SharedInstance once Awake
 * has run. Connect starts initialisation, and its result arrives in UnibillerDidInitialize.
 */
using UnityEngine;
using System;

public class BFStore : MonoBehaviour
{
	#region Public Methods
	private UnibillState UnibillState {
		get;
		set;
	}

	private static BFStore _SharedInstance = null;
	
	public static BFStore SharedInstance {
		get {
			return _SharedInstance;
		}
	}

	/// <summary>
	/// The first instance claims the static slot and survives scene loads; any later copy destroys
	/// its whole game object.
	/// </summary>
	void Awake( )
	{
		if ( _SharedInstance == null )
		{
			_SharedInstance = this;
			DontDestroyOnLoad( gameObject );
		}
		else
		{
			Destroy( gameObject );
		}
	}
	#endregion
	#region Event Management
	public event Action<PurchasableItem> OnStoreDidCompletePurchase;
	public event Action<PurchasableItem> OnStoreDidFailPurchase;
	public event Action<PurchasableItem> OnStoreDidCancelPurchase;
	public event Action OnStoreDidConnect;
	public event Action OnStoreDidFailToConnect;
	public event Action OnStoreDidRestoreTransactions;
	public event Action OnStoreDidNotRestoreTransactions;

	/// <summary>
	/// Subscriptions to Unibiller's static events are paired with removals in OnDisable, so a
	/// disabled or destroyed store no longer receives callbacks.
	/// </summary>
	void OnEnable() {
		Unibiller.onBillerReady += UnibillerDidInitialize;
		Unibiller.onPurchaseComplete += UnibillerDidCompletePurchase;
		Unibiller.onPurchaseFailed += UnibillerDidFailPurchase;
		Unibiller.onPurchaseCancelled += UnibillerDidCancelPurchase;
		Unibiller.onPurchaseRefunded += UnibillerDidRefundPurchase;
		Unibiller.onTransactionsRestored += UnibillerDidRestoreTransactions;
	}
	
	void OnDisable() {
		Unibiller.onBillerReady -= UnibillerDidInitialize;
		Unibiller.onPurchaseComplete -= UnibillerDidCompletePurchase;
		Unibiller.onPurchaseFailed -= UnibillerDidFailPurchase;
		Unibiller.onPurchaseCancelled -= UnibillerDidCancelPurchase;
		Unibiller.onPurchaseRefunded -= UnibillerDidRefundPurchase;
		Unibiller.onTransactionsRestored -= UnibillerDidRestoreTransactions;
	}

	/// <summary>
	/// Stores the state for IsOnline and raises the connect event only on SUCCESS; every other
	/// state raises the failure event.
	/// </summary>
	void UnibillerDidInitialize( UnibillState result )
	{
		UnibillState = result;

		if ( result == UnibillState.SUCCESS )
		{
			if ( OnStoreDidConnect != null )
			{
				OnStoreDidConnect( );
			}
		}
		else
		{
			if ( OnStoreDidFailToConnect != null )
			{
				OnStoreDidFailToConnect( );
			}
		}	
	}
	
	/// <summary>
	/// Listeners are notified first, then the purchase is reported to Playhaven and PZEvent; both
	/// steps sit inside the subscriber check. The reported price comes from the product ID table,
	/// with 1.0 for any unlisted ID.
	/// </summary>
	void UnibillerDidCompletePurchase( PurchasableItem product )
	{
		if ( OnStoreDidCompletePurchase != null )
		{
			OnStoreDidCompletePurchase( product );
			
			double price = 1.0;
			
			if ( product.Id.Equals( "com.evvoto.puzzlepop.starter" ) )
			{
				price = 1.0;
			}
			else if ( product.Id.Equals( "com.evvoto.puzzlepop.value" ) )
			{
				price = 3.0;
			}
			else if ( product.Id.Equals( "com.evvoto.puzzlepop.veteran" ) )
			{
				price = 5.0;
			}
			else if ( product.Id.Equals( "com.evvoto.puzzlepop.elite" ) )
			{
				price = 10.0;
			}
			else if ( product.Id.Equals( "com.evvoto.puzzlepop.best" ) )
			{
				price = 20.0;
			}
			
			Playhaven.trackInAppPurchase( product.Id, 1, PlayhavenAndroidPurchaseResolution.RESOLUTION_VERIFIED, price, string.Empty, "Google Play" );
			PZEvent.TrackEvent( PZEvent.Store.IAPCompleted( product.LocalId ) );
		}
	}
	
	void UnibillerDidFailPurchase( PurchasableItem product )
	{
		if ( OnStoreDidCancelPurchase != null )
		{
			OnStoreDidCancelPurchase( product );
			PZEvent.TrackEvent( PZEvent.Store.IAPFailed( product.LocalId ) );
		}
	}
	
	/// <summary>
	/// A true flag raises the restored event and is tracked; false only raises the not-restored
	/// event.
	/// </summary>
	void UnibillerDidRestoreTransactions( bool txRestored )
	{
		if ( txRestored )
		{
			if ( OnStoreDidRestoreTransactions != null )
			{
				OnStoreDidRestoreTransactions( );
				PZEvent.TrackEvent( PZEvent.Store.IAPsRestored );
			}
		}
		else
		{
			if ( OnStoreDidNotRestoreTransactions != null )
			{
				OnStoreDidNotRestoreTransactions( );
			}
		}	
	}

	void UnibillerDidRefundPurchase( PurchasableItem obj )
	{
	}
	
	void UnibillerDidCancelPurchase( PurchasableItem product )
	{
		if ( OnStoreDidCancelPurchase != null )
		{
			OnStoreDidCancelPurchase( product );
			PZEvent.TrackEvent( PZEvent.Store.IAPCanceled( product.LocalId ) );
		}
	}
	
	public void Connect( )
	{
		Unibiller.Initialise( );
	}
	
	/// <summary>
	/// Online means the library reports itself initialised and the last initialisation state was
	/// not CRITICAL_ERROR.
	/// </summary>
	public bool IsOnline( )
	{
		return Unibiller.Initialised && ( UnibillState != UnibillState.CRITICAL_ERROR );
	}
	
	public void BuyProduct( string productId )
	{
		Unibiller.initiatePurchase( productId );
	}
	
	/// <summary>
	/// Returns null while the library has no item catalogue.
	/// </summary>
	public PurchasableItem ProductWithId( string productId )
	{
		if ( Unibiller.AllPurchasableItems != null)
		{
			PurchasableItem item = Unibiller.GetPurchasableItemById( productId );
			return item;
		}
		
		return null;
	}

	public PurchasableItem[ ] Products( )
	{
		return Unibiller.AllPurchasableItems;
	}
	
	/// <summary>
	/// A product counts as owned only when its purchase count is exactly 1.
	/// </summary>
	public bool IsNonConsumableWithIdOwned( string productId )
	{
		var purchasable = ProductWithId( productId );
		var products = Unibiller.GetPurchaseCount( purchasable );
		var wasPurchased = products == 1;
		return wasPurchased;
	}
	
	public void RestoreTransactions( )
	{
		Unibiller.restoreTransactions( );
	}
	#endregion
}
