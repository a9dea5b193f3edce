// Stand-in for the Playhaven SDK (Playhaven, PlayhavenAndroidPurchaseResolution): its calls are logged, nothing is sent (not Playhaven itself).
using UnityEngine;

public enum PlayhavenAndroidPurchaseResolution { RESOLUTION_VERIFIED }

public static class Playhaven {
	public static void sendContentRequest(string placement, bool showOverlayImmediately, bool animated, object context) {
		Debug.Log("Playhaven: content request '" + placement + "'");
	}

	public static void trackInAppPurchase(string productId, int quantity, PlayhavenAndroidPurchaseResolution resolution, double price, string receipt, string store) {
		Debug.Log("Playhaven: purchase " + productId + " x" + quantity + " " + resolution + " " + price + " (" + store + ")");
	}
}
