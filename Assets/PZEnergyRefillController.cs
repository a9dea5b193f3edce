/*
 * Runs an energy refill panel that shows the refill cost and offers two ways to get energy: buying
 * it with coins or asking Facebook friends for it. Energy, EnergyTimeLeft and Coins return the
 * player's values as strings. While the panel is enabled, player changes are passed on as
 * onHUDChanged through the Changed extension. Both refill actions return at once when energy is
 * already at BFPlayer.CONST_ENERGY_MAX.
 */
using UnityEngine;
using System;
using BFObjectExtensions;

public class PZEnergyRefillController : MonoBehaviour {

	public dfLabel costLabel;
	public dfButton buyBtn;
	public dfButton askBtn;
	public event Action onHUDChanged;

	private static int REFILL_ENERGY_COST = 36;

	void Start (){
		costLabel.Text = REFILL_ENERGY_COST.ToString();
		this.Changed(onHUDChanged);
	}

	public void OnEnable(){
		BFPlayer.Instance.onPlayerChanged += onPlayerChanged;
		// Both buttons are dimmed to 0.2 opacity when energy is full. Opacity is set only here, so
		// it reflects the energy at the moment the panel is enabled.
		buyBtn.Opacity = (BFPlayer.Instance.energy < BFPlayer.CONST_ENERGY_MAX) ? 1f : 0.2f;
		askBtn.Opacity = (BFPlayer.Instance.energy < BFPlayer.CONST_ENERGY_MAX) ? 1f : 0.2f;
		// The Facebook coin check runs half a second after enabling. The message opens only if
		// those coins have not been collected yet.
		Invoke("DelayedEnabled",0.5f);
	}

	void DelayedEnabled(){
		if (!BFFacebook.SharedInstance.AlreadyCollectedFBCoins()){
			BFScenesManager.SharedInstance.OpenFBMessage();
		}
	}

	public void OnDisable(){
		BFPlayer.Instance.onPlayerChanged -= onPlayerChanged;
	}

	private void onPlayerChanged() {
		this.Changed(onHUDChanged);
	}

	public string Energy {get{ 
			return BFPlayer.Instance.energy.ToString();
		}}

	public string EnergyTimeLeft {get{ 
			// Energy is refreshed every time this property is read, before the remaining time is
			// taken.
			BFPlayer.Instance.refreshEnergy();
			TimeSpan timeLeft = BFPlayer.Instance.timeUntilNextEnergy();
			if (timeLeft.TotalSeconds == 0.0){
				return Language.Get("HUDLabelEnergyFull");
			}
			// Only the minute and second components are shown. For example, 1h 05m 03s left
			// displays as 05:03.
			return string.Format("{0:D2}:{1:D2}",timeLeft.Minutes,timeLeft.Seconds);
		}}

	public string Coins {get{ 
			return BFPlayer.Instance.coins.ToString();
		}}

	public void BuyCoins(){
		BFScenesManager.SharedInstance.OpenStore();
	}
	public void AskEnergy(){
		BFPlayer player = BFPlayer.Instance;
		if (player.energy >= BFPlayer.CONST_ENERGY_MAX) return;

		if (!FB.IsLoggedIn){
			PZEvent.TrackEvent(PZEvent.Facebook.EnergyRefill.Login);
		}
		PZEvent.TrackEvent(PZEvent.Facebook.SendEnergyRequest);
		BFFacebook.SharedInstance.SendHelpRequest();
	}

	public void PurchaseEnergy(){
		BFPlayer player = BFPlayer.Instance;
		if (player.energy >= BFPlayer.CONST_ENERGY_MAX) return;

		// With exactly 36 coins the purchase goes through and leaves 0 coins. With 35 or fewer,
		// the store opens instead.
		if (player.coins >= REFILL_ENERGY_COST){
			player.addEnergy(5);
			PZEvent.TrackEvent(PZEvent.Board.Purchased.RefillEnergy);
			player.spendCoins(REFILL_ENERGY_COST);
			BFScenesManager.SharedInstance.PopControl(GetComponent<dfPanel>());
			PlayPurchaseSfx();
		} else {
			BFScenesManager.SharedInstance.OpenStore();
		}
	}

	/// <summary>
	/// Each call adds a fresh AudioSource and removes it after 2 seconds. When sounds are disabled
	/// the clip still plays, but at volume 0.
	/// </summary>
	private void PlayPurchaseSfx(){
		AudioClip coinSound = (AudioClip) Resources.Load("SFX/coin", typeof(AudioClip));
		AudioSource component = gameObject.AddComponent<AudioSource>();
		component.playOnAwake = false;
		component.clip = coinSound;
		component.volume = (BFPlayer.Instance.soundsEnabled ? 1f : 0f);
		component.Play();
		Destroy(component, 2f);
	}

}
