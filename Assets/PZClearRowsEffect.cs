/*
 * Board-tap power-up: tapping a cell that holds a block spends one stored charge and clears that
 * cell's whole row and column. It then notifies the board, plays a sound and adds its cost to
 * coinsSpent. The charge count is kept on the player object and the used flag on the current
 * level, so neither is held by this component. It relies on board having been set by Activate
 * before any tap reaches TriggerOn.
 */
using UnityEngine;

public class PZClearRowsEffect : PZConsumableEffect {
	public PZClearRowsEffect() {
	}
	
	public override void TriggerOn(int r, int c)
	{
		PZLevelBlockController block = board.LevelBlockControllerAt(r, c);
		// Taps on an empty cell, or with no charges left, do nothing and leave both the count and
		// the used flag unchanged.
		if (block != null && this.Count > 0) {
			PZPowerUpPanelController powerUpPanel = BFScenesManager.SharedInstance.GetControl("PowerUpPanel").GetComponent<PZPowerUpPanelController>();
			powerUpPanel.TweenClose();
			
			AlreadyUsed = true;
			this.Count--;
			PZEvent.TrackEvent(PZEvent.Board.CurrentLevel.Used.Banana);
			PZEvent.TrackEvent(PZEvent.Board.Used.Banana);
			GetComponent<PZPowerupButton>().UpdateLabels();
			
			// Each pass clears one cell of the tapped row and one of its column, so the tapped
			// cell itself is cleared by both calls.
			for (int i = 0; i < PZBoardController.DIM; i++)
			{
				board.ClearBlockAt(i, r);
				board.ClearBlockAt(c, i);
			}
			
			//END POWERUP
			board.DidActivateConsumableEffect();
			
			//play audio
			board.tile1Audio.PlayOneShot (board.tile1Audio.clip);
			
			// The fixed cost from PurchaseCost is added on every use.
			PZGardeFenMgr.SharedInstance.coinsSpent += PurchaseCost();
		}
	}
	
	public override int Count {
		get {
			return BFPlayer.Instance.clearRowsEffectCount;
		}
		set {
			BFPlayer.Instance.clearRowsEffectCount = value;
		}
	}
	
	public override bool AlreadyUsed {
		get {
			// Reads false while the board or its level is missing; the setter has no such check
			// and needs both to be present.
			return board && board.level && board.level.usedCR;
		}
		set {
			board.level.usedCR = value;
		}
	}
	
	public override string IconName()
	{
		return "icon_powerup_3";
	}
	
	public override string Description()
	{
		return Language.Get("Powerup3Desc");	
	}
	
	public override string RemainingTime()
	{
		string str = "";
		if (this.Count > 0)
		{
			str = Language.Get("PowerupTapBoard");	
		}
		
		return str;
	}
	
	public override int PurchaseCost()
	{
		return 60;
	}
	
	public override void AddOne()
	{
		this.Count++;
		
		PZEvent.TrackEvent(PZEvent.Board.CurrentLevel.Purchased.Banana);
		PZEvent.TrackEvent(PZEvent.Board.Purchased.Banana);
	}
}
