/*
 * Button power-up that spends one charge to shuffle the board, showing an announcement and playing
 * a blender sound. It marks itself as recharging. When it has no charges, its status text shows
 * the time left until the player's consumable is full.
 */
using UnityEngine;

public class PZScrambleEffect : PZConsumableEffect {
	public PZScrambleEffect()
	{
		
	}
	
	private void Awake()
	{
		// Awake forces recharges on, overriding any value set in the inspector.
		this.recharges = true;
	}
	
	public override void Trigger()
	{
		board = PZBoardController.Instance();
		
		// Needs board input enabled and a positive count; otherwise the press does nothing.
		if (board.InputEnabled && this.Count > 0)
		{
			PZPowerUpPanelController powerUpPanel = BFScenesManager.SharedInstance.GetControl("PowerUpPanel").GetComponent<PZPowerUpPanelController>();
		powerUpPanel.TweenClose();
			
			AlreadyUsed = true;
		this.Count--;
			PZEvent.TrackEvent(PZEvent.Board.CurrentLevel.Used.Blender);
			PZEvent.TrackEvent(PZEvent.Board.Used.Blender);
			GetComponent<PZPowerupButton>().UpdateLabels();
			
			BFScenesManager.SharedInstance.OpenAnnouncement(Language.Get("MsgShuffling"));
			// The shuffle runs as a coroutine, so the steps below run before it finishes.
			StartCoroutine(board.AnimatedShuffleBoard(false));
			
			//END POWERUP
			board.DidActivateConsumableEffect();
			
			//play audio
			board.blenderAudio.Play();
			
			PZGardeFenMgr.SharedInstance.coinsSpent += PurchaseCost();
		}
	}
	
	public override int Count {
		get {
			return BFPlayer.Instance.scrambleEffectCount;
		}
		set {
			BFPlayer.Instance.scrambleEffectCount = value;
		}
	}
	
	public override bool AlreadyUsed {
		get {
			return board && board.level && board.level.usedS;
		}
		set {
			board.level.usedS = value;
		}
	}
	
	public override string IconName()
	{
		return "icon_powerup_5";
	}
	
	public override string Description()
	{
		return Language.Get("Powerup5Desc");	
	}
	
	public override string RemainingTime()
	{
		string str = "";
		if (this.Count > 0)
		{
			str = Language.Get("PowerupTapUse");	
		} else {
			// D2 pads each part to two digits, so 1 h 5 m 9 s gives 01:05:09; whole days are not
			// part of Hours.
			System.TimeSpan time = BFPlayer.Instance.timeUntilConsumable1IsFull();
			str = string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
		}
		
		return str;
	}
	
    public override bool UsesButton()
    {
        return true;
    }

	public override int PurchaseCost()
	{
		// Added to coinsSpent each time the effect is used.
		return 18;	
	}
	
	public override void AddOne()
	{
		this.Count++;
		
		PZEvent.TrackEvent(PZEvent.Board.CurrentLevel.Purchased.Blender);
		PZEvent.TrackEvent(PZEvent.Board.Purchased.Blender);
	}
}
