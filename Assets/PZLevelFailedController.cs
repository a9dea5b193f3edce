/*
 * Fills the level-failed panel from a level in Init. Each enabled boss shows a cleared/required
 * count, coloured by whether its goal was met, plus the target colour's sprite. The visible
 * targets are laid out 0.1s after the panel is enabled. Replay re-enters gameplay when energy
 * remains and skips the map avatar update that OnDisable otherwise performs.
 */
using UnityEngine;

public class PZLevelFailedController : MonoBehaviour {
	public dfLabel titleLabel;
	public dfSprite target1Sprite;
	public dfSprite target2Sprite;
	public dfSprite target3Sprite;
	public dfLabel count1Label;
	public dfLabel count2Label;
	public dfLabel count3Label;

	/// <summary>
	/// Set true by each Init and cleared only by Replay, so returning to gameplay leaves the map
	/// avatar alone.
	/// </summary>
	bool shouldUpdateAvatar = true;

	public void Init(PZLevel level) {
		shouldUpdateAvatar = true;
		titleLabel.Text = Language.Get ("Level") + " " + BFPlayer.Instance.currentLevel;

		if (level.Boss1Enabled()) {
			// update label color
			if (level.boss1.totalCleared >= level.boss1.requiredNumber) {
				// A met goal, cleared at least required (for example 10/10 or 12/10), gets the
				// first colour; a shortfall like 7/10 gets the second.
				count1Label.Color = new Color32(79, 104, 0, 255);
			} else {
				count1Label.Color = new Color32(91, 23, 0, 255);
			}

			count1Label.Text = level.boss1.totalCleared.ToString() +"/" + level.boss1.requiredNumber.ToString();
			target1Sprite.SpriteName = PZLevelBlockController.SpriteNameFor(level.boss1.requiredColor);
			count1Label.gameObject.SetActive(true);
			target1Sprite.gameObject.SetActive(true);
		} else {
			count1Label.gameObject.SetActive(false);
			target1Sprite.gameObject.SetActive(false);
		}

		if (level.Boss2Enabled()) {
			// update label color
			if (level.boss2.totalCleared >= level.boss2.requiredNumber) {
				count2Label.Color = new Color32(79, 104, 0, 255);
			} else {
				count2Label.Color = new Color32(91, 23, 0, 255);
			}

			count2Label.Text = level.boss2.totalCleared.ToString() +"/" + level.boss2.requiredNumber.ToString();
			target2Sprite.SpriteName = PZLevelBlockController.SpriteNameFor(level.boss2.requiredColor);
			count2Label.gameObject.SetActive(true);
			target2Sprite.gameObject.SetActive(true);
		} else {
			count2Label.gameObject.SetActive(false);
			target2Sprite.gameObject.SetActive(false);
		}

		if (level.Boss3Enabled()) {
			// update label color
			if (level.boss3.totalCleared >= level.boss3.requiredNumber) {
				count3Label.Color = new Color32(79, 104, 0, 255);
			} else {
				count3Label.Color = new Color32(91, 23, 0, 255);
			}
			
			count3Label.Text = level.boss3.totalCleared.ToString() +"/" + level.boss3.requiredNumber.ToString();
			target3Sprite.SpriteName = PZLevelBlockController.SpriteNameFor(level.boss3.requiredColor);
			count3Label.gameObject.SetActive(true);
			target3Sprite.gameObject.SetActive(true);
		} else {
			count3Label.gameObject.SetActive(false);
			target3Sprite.gameObject.SetActive(false);
		}
	}

	void OnDisable() {
		// False only after Replay; any other close moves the map avatar.
		if (shouldUpdateAvatar) {
			var mapController = BFScenesManager.SharedInstance.GetControl("Map").GetComponent<PZMapController>();
			mapController.UpdateAvatarPosition();
		}
	}

	public void Replay() {
		if (BFPlayer.Instance.energy > 0) {
			// Cleared before popping so that, if the pop disables this panel, OnDisable leaves the
			// avatar alone.
			shouldUpdateAvatar = false;
			var scenesManager = BFScenesManager.SharedInstance;
			scenesManager.PopControl(GetComponent<dfPanel>());
			scenesManager.EnterGameplay();
		} else {
			BFScenesManager.SharedInstance.OpenNoMoreEnergyPopup();
		}
	}

	public void OnEnable() {
		// FixTargetPos needs the active flags that Init set on the target sprites.
		Invoke("FixTargetPos", 0.1f);
	}

	void FixTargetPos() {

		// Uses the same positions as the complete panel: three at 198/323/448, two at 260/385, one
		// at 323.
		if (target3Sprite.gameObject.activeSelf) {
			target1Sprite.RelativePosition = new Vector3(198, 28, 0);
			target2Sprite.RelativePosition = new Vector3(323, 28, 0);
			target3Sprite.RelativePosition = new Vector3(448, 28, 0);
		} else if (target2Sprite.gameObject.activeSelf) {
			target1Sprite.RelativePosition = new Vector3(260, 28, 0);
			target2Sprite.RelativePosition = new Vector3(385, 28, 0);
		} else {
			target1Sprite.RelativePosition = new Vector3(323, 28, 0);
		}
	}
}
