/*
 * Drives the popup for one consumable effect. Init shows the effect's icon and description. While
 * the popup is enabled, its status refreshes each second and player changes raise onHUDChanged.
 * The button uses an owned charge; with none it buys one for coins, or opens the store if coins
 * are short. TweenClose clears the board's active effect and plays the close tween, and the
 * finished tween pops the panel.
 */
using UnityEngine;
using System;
using BFObjectExtensions;

public class PZPowerUpPanelController : MonoBehaviour {
	public dfTweenVector3 tween;
	public dfTweenVector3 tweenClose;
	public dfSprite powerUpIcon;
	public dfLabel effectLabel;
	public dfLabel effectStatus;

	public dfButton buyBtn;
	public dfButton dismissBtn;
	public dfSprite coinsIcon;
	public dfLabel priceLabel;

	PZConsumableEffect effect;

	public event Action onHUDChanged;

	public void Init(PZConsumableEffect fx) {
		effect = fx;
		powerUpIcon.SpriteName = fx.IconName ();
		effectLabel.Text = fx.Description ();
		UpdateTime ();

		this.Changed (onHUDChanged);

		PZEvent.TrackEvent(PZEvent.Board.PressedPowerUp);
	}

	public void BtnPressed () {
		// With a charge, the effect triggers. With none, coins are checked against the cost: for
		// example, 50 coins at cost 30 spends 30 and adds one charge.
		if (effect.Count > 0) {
			// trigger the power up
			effect.Trigger ();
		} else {
			// spend coins and add one time
			if (BFPlayer.Instance.coins >= effect.PurchaseCost()) {
				BFPlayer.Instance.spendCoins(effect.PurchaseCost());
				effect.AddOne ();
				UpdateTime();
			} else {
				BuyCoins();
			}
		}

		this.Changed (onHUDChanged);
	}

	void OnEnable () {
		tween.Play ();
		// First refresh comes after 1s, then every second until OnDisable cancels it.
		InvokeRepeating ("UpdateTime", 1, 1);
		BFPlayer.Instance.onPlayerChanged += SendChange;
		SendChange ();
	}

	void OnDisable () {
		CancelInvoke ("UpdateTime");
		BFPlayer.Instance.onPlayerChanged -= SendChange;
	}

	void SendChange () {
		this.Changed (onHUDChanged);
	}

	void UpdateTime () {
		buyBtn.Show ();
		effectStatus.Text = effect.RemainingTime ();

		// With charges, button-style effects show "Use" and dismiss, and other effects hide the
		// buy button. With no charges, the price and coin icon show and the button text is
		// emptied.
		if (effect.Count > 0) {
			dismissBtn.Hide();
			PZBoardController.Instance().PlaySparkleLines();

			if (effect.UsesButton()) {
				dismissBtn.Show ();
				coinsIcon.Hide();
				priceLabel.Hide();
				buyBtn.Text = Language.Get("PowerupUse");
			} else {
				buyBtn.Hide ();
			}
		} else {
			dismissBtn.Show ();
			coinsIcon.Show();
			priceLabel.Show();
			priceLabel.Text = effect.PurchaseCost().ToString();
			buyBtn.Text = string.Empty;
		}
	}

	public void BuyCoins () {
		BFScenesManager.SharedInstance.OpenStore ();
	}

	public void TweenClose() {
		PZBoardController.Instance().ActiveConsumableEffect = null;
		tweenClose.Play ();
	}

	public void TweenCloseFinished () {
		BFScenesManager.SharedInstance.PopControl (GetComponent<dfPanel>());
	}

	public string Coins {	
		get {
			return BFPlayer.Instance.coins.ToString();
		}
	}

	public string EffectCount {	
		get {
			// Empty until Init sets an effect.
			return effect != null ? effect.Count.ToString () : string.Empty;
		}
	}
}
