/*
 * Shows a store product's title and localized price. The panel is hidden when the store is offline
 * or the product has no price. SkuDetailsChanged is raised whenever Product is set.
 */
using UnityEngine;

public class BFStoreProductCell : MonoBehaviour {
	public string ProductId;
	private PurchasableItem _p;
	public delegate void SkuDetailsChangedEventHandler();
	public event SkuDetailsChangedEventHandler SkuDetailsChanged;
	
	private PurchasableItem Product {
		get {
			return _p;
		}		
		set {
			_p = value;
			if(SkuDetailsChanged != null) SkuDetailsChanged();
		}
	}
	
	public string Title {
		get {
			// The title comes from Language with ProductId as the key, not from the product.
			return Product == null ? string.Empty : Language.Get(ProductId);
		}
	}
	public string Price {
		get {
			return Product == null || Product.localizedPriceString == null ? string.Empty : Product.localizedPriceString;
		}
	}
	
	void OnEnable () {
		PurchasableItem p = null;
		if ( BFStore.SharedInstance.IsOnline () ) {
			p = BFStore.SharedInstance.ProductWithId (ProductId);
		}
		
		Product = p;
		
		if (Product == null || Product.localizedPriceString == null) {
			GetComponent<dfPanel>().Hide();
		} else {
			GetComponent<dfPanel>().Show();
			// Raised a second time here, after the panel is shown.
			if(SkuDetailsChanged != null) SkuDetailsChanged();
		}
		
	}
	
	
	
	public void PurchaseProduct () {
		BFStore.SharedInstance.BuyProduct (ProductId);
	}
}
