/*
 * Sells an 80-coin bundle. With enough coins, it spends them, adds one to each of three
 * clear-effect counts and 5 energy, tracks the event and closes the panel; otherwise it opens the
 * store.
 */
using UnityEngine;

public class PZOfferPopup : MonoBehaviour {
	private static int OFFER_COST = 80;

	public void PurchaseOffer(){
		BFPlayer player = BFPlayer.Instance;
		// The retry count is reset on every call, even when coins fall short.
		player.levelRetries = 0;
		if (player.coins >= OFFER_COST){
			player.spendCoins(OFFER_COST);
			player.clearOneEffectCount ++;
			player.clearNineEffectCount ++;
			player.clearRowsEffectCount ++;
			PZEvent.TrackEvent(PZEvent.Board.Purchased.BundleOffer);
			player.addEnergy(5);
			GetComponent<BFManagedControl>().ClosePanel();
		} else {
			BFScenesManager.SharedInstance.OpenStore();
		}
	}
}
