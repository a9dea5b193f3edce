/*
 * Turns player values into display strings and re-raises each player change as onHUDChanged.
 */
using System;
using UnityEngine;
using BFObjectExtensions;

public class PZHUDController : MonoBehaviour
{
	void Start( )
	{
		// Fires once at start so listeners draw initial values before any player change.
		this.Changed( onHUDChanged );
	}

    public void OnEnable( )
    {
		BFPlayer.Instance.onPlayerChanged += onPlayerChanged;
    }
	
	public void OnDisable( )
	{
		BFPlayer.Instance.onPlayerChanged -= onPlayerChanged;
	}
	
	void onPlayerChanged( )
	{
		this.Changed( onHUDChanged );
	}

	public event Action onHUDChanged;
	
	public string Energy {
		
		get {
			return BFPlayer.Instance.energy.ToString( );
		}
	}
	
	/// <summary>
	/// Refreshes energy first so elapsed recharges are counted. A zero span shows the localized
	/// full label; otherwise it shows minutes and seconds, e.g. 2100 s as 35:00.
	/// </summary>
	public string EnergyTimeLeft {
		
		get {
			BFPlayer.Instance.refreshEnergy();
			TimeSpan span = BFPlayer.Instance.timeUntilNextEnergy();
			if (span.TotalSeconds == 0) {
				return Language.Get("HUDLabelEnergyFull");
			}
			return String.Format("{0:D2}:{1:D2}", span.Minutes, span.Seconds);
		}
	}
	
	public string Coins {
		
		get {
			return BFPlayer.Instance.coins.ToString();
		}
	}
	
	public void BuyCoins( ) 
	{
		BFScenesManager.SharedInstance.OpenStore();
	}
	
	public void BuyEnergy( ) 
	{
		BFScenesManager.SharedInstance.OpenEnergyRefill( );
	}
}
