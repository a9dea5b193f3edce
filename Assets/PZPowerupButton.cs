/*
 * Keeps a power-up button's look in step with the consumable effect on the same object, and opens
 * the power-up popup when pressed. UpdateLabels picks one of three looks. An already-used effect
 * is grey with no counters. A recharging effect with none left is pink, with the not-ready counter
 * and a plus. Otherwise the count shows, yellow when above zero and pink with a plus at zero. It
 * reruns on player changes and 0.2s after enabling.
 */
using UnityEngine;

public class PZPowerupButton : MonoBehaviour {
	public dfSprite counterReadyBgSprite;
	public dfSprite counterNotReadyBgSprite;
	public dfSprite plusSprite;
	public dfSprite powerUpIconSprite;
	public dfLabel countLabel;
	public dfRadialSprite radialSprite;
	dfButton powerUpButton;
	PZConsumableEffect ce;

	/// <summary>
	/// Seconds until the next radial fill step.
	/// </summary>
	float delta = 0.2f;

	void Awake() {
		this.powerUpButton = GetComponent<dfButton>();
		this.ce = GetComponent<PZConsumableEffect>();
	}

	public void OnEnable () {
		BFPlayer.Instance.onPlayerChanged += UpdateLabels;

		Invoke ("UpdateLabels", 0.2f);
	}
	
	public void OnDisable() {
		BFPlayer.Instance.onPlayerChanged -= UpdateLabels;
	}
	

	public void UpdateLabels() {
		if (ce.AlreadyUsed) {
			counterReadyBgSprite.gameObject.SetActive(false);
			counterNotReadyBgSprite.gameObject.SetActive(false);
			plusSprite.gameObject.SetActive(false);
			powerUpButton.BackgroundSprite = "btn_circle_grey";
			powerUpButton.PressedSprite = "btn_circle_grey";
		} else if (ce.recharges && Count == 0) {
			counterReadyBgSprite.gameObject.SetActive(false);
			counterNotReadyBgSprite.gameObject.SetActive(true);
			plusSprite.gameObject.SetActive(true);
			powerUpButton.BackgroundSprite = "btn_circle_pink";
			powerUpButton.PressedSprite = "btn_circle_pink_down";
		} else {
			countLabel.Text = Count.ToString();
			counterReadyBgSprite.gameObject.SetActive(true);
			counterNotReadyBgSprite.gameObject.SetActive(false);

			if (Count == 0) {
				powerUpButton.BackgroundSprite = "btn_circle_pink";
				powerUpButton.PressedSprite = "btn_circle_pink_down";
			} else {
				powerUpButton.BackgroundSprite = "btn_circle_yellow";
				powerUpButton.PressedSprite = "btn_circle_yellow_down";
			}

			plusSprite.gameObject.SetActive(Count == 0);
		}
	}

	void FixedUpdate() {
		if (ce.recharges && radialSprite.gameObject.activeInHierarchy) {
			delta -= Time.fixedDeltaTime;
			if (delta <= 0.0f) {
				delta = 0.2f;
				// Each 0.2s step adds about 0.1, so the fill stays just under 1 after ten steps
				// and wraps to empty on roughly the eleventh, about 2.2s in.
				radialSprite.FillAmount += 0.2f - 0.100001f;
				if (radialSprite.FillAmount >= 1.0f) {
					radialSprite.FillAmount = 0.0f;
				}
			}
		}
	}

	public void performAction() {
		if (ce.AlreadyUsed) {
			BFScenesManager.SharedInstance.OpenMessagePopup("Whoops", Language.Get("PowerUpOnlyOnce"));
			return;
		}

		// The popup opens and the effect activates only while the board accepts input; otherwise
		// the press does nothing.
		if (PZBoardController.Instance().InputEnabled) {
			BFScenesManager.SharedInstance.OpenPowerUp (ce);
			ce.Activate();
		}
	}

	
	/// <summary>
	/// Reads and writes the effect's Count through GetComponent, not the cached ce field.
	/// </summary>
	public int Count {
		set {
			this.GetComponent<PZConsumableEffect>().Count = value;
		}
		get {
			return this.GetComponent<PZConsumableEffect>().Count;
		}
	}
}
