/*
 * Button power-up that spends one charge to add five moves to the current level. Its button slides
 * in and out with two tweens. Start computes their positions from the button's resting place
 * offset by 150 units on y, and places the button at that offset first. Charges are kept on the
 * player object and the used flag on the level.
 */
using UnityEngine;

public class PZMoreMovesEffect : PZConsumableEffect {
	public dfTweenVector3 tweenEnter;
	public dfTweenVector3 tweenLeave;
	
	/// <summary>
	/// Offset position where the button waits before the enter tween runs.
	/// </summary>
	private Vector3 startingPos;
	
	public PZMoreMovesEffect()	{
	}
	
	public void Start()
	{
		dfButton button = GetComponent<dfButton>();
		
		tweenEnter.StartValue = new Vector3(button.RelativePosition.x, button.RelativePosition.y + 150.0f, button.RelativePosition.z);
		tweenEnter.EndValue = new Vector3(button.RelativePosition.x, button.RelativePosition.y, button.RelativePosition.z);
		
		tweenLeave.StartValue = new Vector3(button.RelativePosition.x, button.RelativePosition.y, button.RelativePosition.z);
		tweenLeave.EndValue = new Vector3(button.RelativePosition.x, button.RelativePosition.y + 150.0f, button.RelativePosition.z);

		startingPos = new Vector3(button.RelativePosition.x, button.RelativePosition.y + 150.0f, button.RelativePosition.z);
		button.RelativePosition = startingPos;
	}
	
	private void OnDisable()
	{
		dfButton button = GetComponent<dfButton>();
		// Whenever this component is disabled, the button is put at the leave tween's end point.
		button.RelativePosition = tweenLeave.EndValue;
	}

    public override void Trigger()
    {
        board = PZBoardController.Instance();

        // The leave tween plays on every press, even when input is disabled or no charges remain
        // and nothing else happens.
        tweenLeave.Play();
        if (board.InputEnabled && this.Count > 0)
        {
            PZPowerUpPanelController powerUpPanel = BFScenesManager.SharedInstance.GetControl("PowerUpPanel").GetComponent<PZPowerUpPanelController>();
            powerUpPanel.TweenClose();

            AlreadyUsed = true;
            this.Count--;
            PZEvent.TrackEvent(PZEvent.Board.CurrentLevel.Used.ExtraMoves);
            PZEvent.TrackEvent(PZEvent.Board.Used.ExtraMoves);
            GetComponent<PZPowerupButton>().UpdateLabels();

            // Raising maxMoves by 5 turns a 20-move level into 25 moves; the labels are refreshed
            // straight after.
            board.level.maxMoves += 5;
            board.level.UpdateLabels();

            //END POWERUP
            board.DidActivateConsumableEffect();

            //play audio
            board.comboAudio.Play();

            PZGardeFenMgr.SharedInstance.coinsSpent += PurchaseCost();
        }
    }
	
	public override int Count {
		get {
			return BFPlayer.Instance.moreMovesEffectCount;
		}
		set {
			BFPlayer.Instance.moreMovesEffectCount = value;
		}
	}
	
	public override bool AlreadyUsed {
		get {
			// False while the board or level is missing; Trigger sets board before writing this.
			return board && board.level && board.level.usedMM;
		}
		set {
			board.level.usedMM = value;
		}
	}
	
	public override string IconName()
	{
		return "icon_powerup_6";
	}
	
	public override string Description()
	{
		return Language.Get("Powerup6Desc");	
	}
	
	public override string RemainingTime()
	{
		string str = "";
		// Returns empty text once no charges remain.
		if (this.Count > 0)
		{
			str = Language.Get("PowerupTapUse");	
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
		return 72;
	}
	
	public override void AddOne()
	{
		this.Count++;
		
		PZEvent.TrackEvent(PZEvent.Board.CurrentLevel.Purchased.ExtraMoves);
		PZEvent.TrackEvent(PZEvent.Board.Purchased.ExtraMoves);
	}
}
