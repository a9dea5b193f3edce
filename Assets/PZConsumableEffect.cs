/*
 * Base for power-ups that draw on a stored count. Tap-on-board effects override TriggerOn, and
 * button effects override Trigger and return true from UsesButton. Only Activate, or a subclass's
 * own Trigger, assigns the board field, so a TriggerOn effect must be activated first.
 */
using UnityEngine;

public abstract class PZConsumableEffect : MonoBehaviour {
	protected PZBoardController board;
	
	/// <summary>
	/// Set true by effects whose charges refill over time.
	/// </summary>
	public bool recharges;
	
	protected PZConsumableEffect() {
	}
	
    public virtual void TriggerOn(int r, int c)
	{
		
	}

    public virtual bool UsesButton()
    {
        return false;
    }
	
	public virtual void Trigger()
	{
		
	}
	
	public virtual void Activate()
	{
		// Registers this effect as the board's active one, which is how later board taps reach
		// TriggerOn.
		board = PZBoardController.Instance();
		board.ActiveConsumableEffect = this;
	}
	
	public abstract int Count
	{
		get; set;
	}
	
	public abstract bool AlreadyUsed
	{
		get; set;
	}
	
	public abstract string IconName();
	
	public abstract string Description();
	
	public abstract string RemainingTime();
	
	public abstract int PurchaseCost();
	
	public abstract void AddOne();
}
