/*
 * Fills the level-complete panel from a finished level in Init, then reveals the earned stars and
 * the highscore when the intro tween ends. IntroTweenEnded reads the level stored by Init, so Init
 * must run first. Init also creates the star sounds when none are assigned. While enabled, the
 * volume of those sounds follows the player's sound setting. Replay re-enters gameplay if the
 * player has energy, and NextLevel flags the map to enter the next node. On disable, the map
 * avatar is updated and the level is reported to BFFacebook.
 */
using UnityEngine;

public class PZLevelCompleteController : MonoBehaviour {
	public dfLabel titleLabel;
	public dfLabel pointsLabel;
	public dfSprite highscoreSprite;
	public dfSprite star1Sprite;
	public dfSprite star1fullSprite;
	public dfSprite star2Sprite;
	public dfSprite star2fullSprite;
	public dfSprite star3Sprite;
	public dfSprite star3fullSprite;
	public dfSprite target1Sprite;
	public dfSprite target2Sprite;
	public dfSprite target3Sprite;
	public dfLabel count1Label;
	public dfLabel count2Label;
	public dfLabel count3Label;

	/// <summary>
	/// Level given to Init; IntroTweenEnded reads its star count and highscore flag.
	/// </summary>
	PZLevel theLevel;

	public AudioSource starEarn1Sfx;
	public AudioSource starEarn2Sfx;
	public AudioSource starEarn3Sfx;

	public void Init(PZLevel level) {
		this.theLevel = level;
		titleLabel.Text = Language.Get ("Level") + " " + BFPlayer.Instance.currentLevel;
		pointsLabel.Text = level.points.ToString ();
		// The full stars and the highscore start hidden, and IntroTweenEnded shows only the earned
		// ones.
		highscoreSprite.Hide();
		star1fullSprite.Hide();
		star2fullSprite.Hide();
		star3fullSprite.Hide();

		// An enabled boss shows cleared/required, for example "7/10", with its colour sprite. A
		// disabled boss hides both widgets, and FixTargetPos later lays out the targets from those
		// active flags.
		if (level.Boss1Enabled()) {
			count1Label.Text = level.boss1.totalCleared.ToString() +"/" + level.boss1.requiredNumber.ToString();
			target1Sprite.SpriteName = PZLevelBlockController.SpriteNameFor(level.boss1.requiredColor);
			count1Label.gameObject.SetActive(true);
			target1Sprite.gameObject.SetActive(true);
		} else {
			count1Label.gameObject.SetActive(false);
			target1Sprite.gameObject.SetActive(false);
		}

		if (level.Boss2Enabled()) {
			count2Label.Text = level.boss2.totalCleared.ToString() +"/" + level.boss2.requiredNumber.ToString();
			target2Sprite.SpriteName = PZLevelBlockController.SpriteNameFor(level.boss2.requiredColor);
			count2Label.gameObject.SetActive(true);
			target2Sprite.gameObject.SetActive(true);
		} else {
			count2Label.gameObject.SetActive(false);
			target2Sprite.gameObject.SetActive(false);
		}

		if (level.Boss3Enabled()) {
			count3Label.Text = level.boss3.totalCleared.ToString() +"/" + level.boss3.requiredNumber.ToString();
			target3Sprite.SpriteName = PZLevelBlockController.SpriteNameFor(level.boss3.requiredColor);
			count3Label.gameObject.SetActive(true);
			target3Sprite.gameObject.SetActive(true);
		} else {
			count3Label.gameObject.SetActive(false);
			target3Sprite.gameObject.SetActive(false);
		}

		// Runs only when the first source is unassigned. It adds three sources with the same clip
		// at pitches 1.0, 1.1 and 1.2, so each later star sounds higher.
		if (starEarn1Sfx == null) {
			AudioClip clip;
			AudioSource source;

			clip = (AudioClip) Resources.Load("SFX/star_earn", typeof(AudioClip));
			source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			starEarn1Sfx = source;
			starEarn1Sfx.clip = clip;

			clip = (AudioClip) Resources.Load("SFX/star_earn", typeof(AudioClip));
			source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			starEarn2Sfx = source;
			starEarn2Sfx.pitch = 1.1f;
			starEarn2Sfx.clip = clip;

			clip = (AudioClip) Resources.Load("SFX/star_earn", typeof(AudioClip));
			source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			starEarn3Sfx = source;
			starEarn3Sfx.pitch = 1.2f;
			starEarn3Sfx.clip = clip;
		}
	}

	public void IntroTweenEnded() {
		int stars = theLevel.stars();
		// Stars build up: with 2 stars the first plays at once and the second 0.3s later; a third
		// would follow at 0.6s.
		if (stars > 0) {
			Animate(star1fullSprite);
			starEarn1Sfx.Play();
		}
		if (stars > 1) {
			Animate(star2fullSprite);
			starEarn2Sfx.PlayDelayed(0.3f);
		}
		if (stars > 2) {
			Animate(star3fullSprite);
			starEarn3Sfx.PlayDelayed(0.6f);
		}
		if (theLevel.highscore) {
			Animate(highscoreSprite);
		}
	}

	void Animate(dfSprite sprite) {
		// Resets the size to 1x1 before showing the sprite and starting its own dfTweenVector2.
		sprite.Size = new Vector2(1.0f, 1.0f);
		sprite.Show();
		sprite.GetComponent<dfTweenVector2>().Play();
	}

	public void Replay() {
		// Replay needs at least one energy; with zero, it opens the no-energy popup instead.
		if (BFPlayer.Instance.energy > 0) {
			var scenesManager = BFScenesManager.SharedInstance;
			scenesManager.PopControl(GetComponent<dfPanel>());
			scenesManager.EnterGameplay();
		} else {
			BFScenesManager.SharedInstance.OpenNoMoreEnergyPopup();
		}
	}

	public void NextLevel() {
		var mapController = BFScenesManager.SharedInstance.GetControl("Map").GetComponent<PZMapController>();
		// Sets the map's next-node flag before popping this panel; OnDisable then updates the map
		// avatar.
		mapController.autoEnterNextNode = true;
		BFScenesManager.SharedInstance.PopControl(GetComponent<dfPanel>());
	}

	public void OnEnable() {

		// FixTargetPos runs 0.1s later and depends on the target active flags that Init sets.
		Invoke("FixTargetPos", 0.1f);

		// Applies the current setting now, then follows later changes until OnDisable
		// unsubscribes.
		onSoundChanged();
		BFPlayer.Instance.onSoundChanged += onSoundChanged;
	}

	void OnDisable() {
		BFPlayer.Instance.onSoundChanged -= onSoundChanged;
		var mapController = BFScenesManager.SharedInstance.GetControl("Map").GetComponent<PZMapController>();
		mapController.UpdateAvatarPosition();
		BFFacebook.SharedInstance.LevelCompleted (BFPlayer.Instance.currentLevel);
	}

	void onSoundChanged() {
		// Volume is all or nothing: 1 with sounds on, 0 with sounds off.
		starEarn1Sfx.volume = BFPlayer.Instance.soundsEnabled ? 1.0f : 0.0f;
		starEarn2Sfx.volume = BFPlayer.Instance.soundsEnabled ? 1.0f : 0.0f;
		starEarn3Sfx.volume = BFPlayer.Instance.soundsEnabled ? 1.0f : 0.0f;
	}

	void FixTargetPos() {
		// Centres whatever targets are visible. Three sit 125 apart at 198, 323 and 448; two sit
		// at 260 and 385, around the same middle; one alone sits at 323.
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
