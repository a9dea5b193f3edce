/*
 * Shared behavior for a board block: its type and movability, a selection highlight, and a timed
 * clear sequence. That sequence plays sound, particles and glow, may fly the block to a target
 * object, and then destroys the block. The board fills the clear fields (clearOrder,
 * subClearOrder, the playClear counters and the glow flags) before starting Clear, and ResetClear
 * zeroes most of them. Select, Unselect and ScaleUpDown depend on originalScale having been
 * captured, for example by ComputeScaleUpDownSize. Static helpers map a block type to its glow
 * color, particle color and icon name.
 */
using UnityEngine;
using System.Collections;

public class PZLevelBlockController : MonoBehaviour {
	protected bool selected;
	
	/// <summary>
	/// Place in a clear sequence: Clear waits (clearOrder - 1) * 0.3 seconds, so order 1 starts at
	/// once and order 3 after 0.6 seconds. Crystal blocks read a positive value as a neighbor that
	/// is about to clear.
	/// </summary>
	public int clearOrder;
	public int subClearOrder;
	public int playClear3;
	public int playClear4;
	public int playClear5;
	
	public bool showParticles;
	public bool showGlow;
	public bool showGlowStar;
	
	protected Vector2 scaleUpDownSize;
	public Vector2 originalScale;
	
	protected LevelBlockType type;
	
	protected PZBoardController board;

    /// <summary>
    /// Set once Clear starts, so OnDisable can remove a block whose clear was interrupted.
    /// </summary>
    private bool clear;
	protected bool movable = true;
	
	public PZLevelBlockController() {
	}
	
	/// <summary>
	/// Expects a move animator and a scale-up-down animator on the same GameObject, and caches the
	/// board singleton for later clears.
	/// </summary>
	protected virtual void Awake() {
		BFMoveAnimator mover = GetComponent<BFMoveAnimator>();
		mover.AnimSpeed = 9.0f;
		
		BFScaleUpDownAnimator scaleUpDownAnimator = GetComponent<BFScaleUpDownAnimator>();
		scaleUpDownAnimator.AnimSpeed = 5.0f;
		
		board = PZBoardController.Instance();
	}

	public virtual LevelBlockType Type {
		get {
			return this.type;
		}
		set {
			this.type = value;
		}
	}
	
	public virtual bool Movable {
		get {
			return this.movable;	
		}
		set {
			this.movable = value;
		}
	}
	
	/// <summary>
	/// Leaves subClearOrder and showParticles as they are.
	/// </summary>
	public void ResetClear() {
		this.clearOrder = 0;
		
		this.showGlow = false;
		this.showGlowStar = false;
		
		this.playClear3 = 0;
		this.playClear4 = 0;
		this.playClear5 = 0;
	}
	
	public void ScaleUpDown() {
		StartCoroutine(GetComponent<BFScaleUpDownAnimator>().ScaleUpDownTo(this.scaleUpDownSize, this.originalScale));
	}
	
	public IEnumerator Clear(GameObject hitBoss) {
        this.clear = true;

		yield return new WaitForSeconds((this.clearOrder - 1) * 0.3f);
		
		// Pitch rises by 0.1 per count and Clamp01 caps it at 2.0; a playClear3 of 4 gives 1.4.
		// The clear-3 sound takes precedence over the clear-4 and clear-5 sound.
		if (this.playClear3 > 0) {
			board.comboAudio.pitch = 1.0f + Mathf.Clamp01(this.playClear3 * 0.1f);
			board.comboAudio.PlayOneShot (board.sfxCombo1);
			board.clearAudio.PlayOneShot (board.clearAudio.clip);
		} else 	if (this.playClear4 > 0 || this.playClear5 > 0) {
			board.comboAudio.pitch = 1.0f + Mathf.Clamp01((this.playClear4 + this.playClear5) * 0.1f);
			board.comboAudio.PlayOneShot (board.sfxCombo2);
			board.clearAudio.PlayOneShot (board.clearAudio.clip);
		}
		
		//Do graphics
		if (type == LevelBlockType.special_tough) {
			board.PlayShatter2ParticlesOn(transform.position);
		} else {
			board.PlayParticlesOn(transform.position, ParticleBlockColor(type));
		}
		
		if (showGlow) {
			board.PlayGlowOn(transform.position, BlockColor(type));
		}
		
		if (this.showGlowStar) {
			board.PlayGlowStarOn(transform.position, BlockColor(type));
		}
		
		yield return StartCoroutine(GetComponent<BFScaleUpDownAnimator>().ScaleUpDownTo(this.scaleUpDownSize, this.originalScale));
		
		// With a target, the block waits subClearOrder * 0.1 seconds and flies to the target
		// position captured before that wait. It then fades, and about 0.7 seconds later reports
		// its type to the level as cleared.
		if (hitBoss != null) {
			Vector3 bossPos = hitBoss.transform.position;
			
			yield return new WaitForSeconds(subClearOrder * 0.1f);
			
			BFMoveAnimator animator = GetComponent<BFMoveAnimator>();
			animator.AnimSpeed = 20.0f;
			animator.AnimatedMoveEasyOutTo(bossPos);
			
			yield return new WaitForSeconds(0.2f);
			
			BFFadeAnimator fadeAnimator = GetComponent<BFFadeAnimator>();
			fadeAnimator.AnimSpeed = 3.0f;
			fadeAnimator.AnimatedFadeOut(false);
			
			yield return new WaitForSeconds(0.5f);
			
			board.level.FinishedCleared(type);
		}

        // Reached with or without a target, so every clear that runs to the end removes the block.
        Destroy(gameObject);
	}
	
	public virtual void ComputeScaleUpDownSize()
	{
		this.originalScale = transform.localScale;
		this.scaleUpDownSize = new Vector2(transform.localScale.x * 1.5f, transform.localScale.y * 1.5f);
	}

    public void OnDisable()
    {
        // Unity stops a GameObject's coroutines when the object is deactivated, so this removes a
        // block whose clear was left unfinished.
        if (clear)
        {
            Destroy(gameObject);
        }
    }

	/// <summary>
	/// Glow colors for each type; any type without a case gets white.
	/// </summary>
	public static Color BlockColor(LevelBlockType blockType) {
		Color color = Color.white;
		switch (blockType) {
			case LevelBlockType.basic_1:
				color = new Color(0.886f, 0.356f, 0.196f);
				break;
			case LevelBlockType.basic_2:
				color = new Color(0.247f, 0.631f, 0.91f);
				break;
			case LevelBlockType.basic_3:
				color = new Color(0.765f, 0.137f, 0.137f);
				break;
			case LevelBlockType.basic_4:
				color = new Color(0.96f, 0.737f, 0.168f);
				break;
			case LevelBlockType.basic_5:
				color = new Color(0.839f, 0.247f, 0.521f);
				break;
			case LevelBlockType.basic_6:
				color = new Color(0.384f, 0.702f, 0.047f);
				break;
			case LevelBlockType.special_tough:
				color = new Color(0.753f, 0.478f, 0.235f);
				break;
		}
		
		return color;
	}
	
	/// <summary>
	/// Particle colors, all with alpha 0.725; any type without a case gets white.
	/// </summary>
	public static Color ParticleBlockColor(LevelBlockType blockType) {
		Color color = Color.white;
		switch (blockType) {
			case LevelBlockType.basic_1:
				color = new Color(0.976f, 0.392f, 0f, 0.725f);
				break;
			case LevelBlockType.basic_2:
				color = new Color(0f, 0.69f, 0.8f, 0.725f);
				break;
			case LevelBlockType.basic_3:
				color = new Color(0.92f, 0f, 0f, 0.725f);
				break;
			case LevelBlockType.basic_4:
				color = new Color(1f, 0.874f, 0.075f, 0.725f);
				break;
			case LevelBlockType.basic_5:
				color = new Color(0.933f, 0.223f, 0.576f, 0.725f);
				break;
			case LevelBlockType.basic_6:
				color = new Color(0.333f, 0.898f, 0f, 0.725f);
				break;
			case LevelBlockType.special_tough:
				color = new Color(0.753f, 0.478f, 0.235f, 0.725f);
				break;
		}
		
		return color;
	}
	
	public static string SpriteNameFor(LevelBlockType type) {
		if (type == LevelBlockType.special_tough) {
			return "icon_tough";
		} else if (type == LevelBlockType.special_purple) {
			return "icon_donut";
		} else {
			// Uses the enum's integer value plus one, so a type whose value is 0 maps to
			// icon_popsicle_1.
			return "icon_popsicle_" + ((int)type + 1);
		}
	}
	
	public virtual void UpdateSprite() {
		
	}
	
	public void Unselect() {
		if (this.selected) {	
			// Deselecting restores originalScale exactly and selecting uses 1.1 times it; the
			// selected check turns repeated calls into no-ops.
			transform.localScale = this.originalScale;
			this.selected = false;
			UpdateSprite();
		}
	}
	
	public void Select() {
		if (!this.selected) {
			transform.localScale = 1.1f * this.originalScale;
			this.selected = true;
			UpdateSprite();
		}
	}
}
