/*
 * Block with six basic color types, each with a normal and a selected sprite, plus a jail overlay
 * that is shown while the block cannot move. Setting Type swaps the sprite at once. Setting
 * Movable to a new value either breaks the jail with particles and a sound, or shows the jail
 * again at full opacity.
 */
using UnityEngine;

public class PZLevelBlockBasic : PZLevelBlockController {
	public Sprite basicSprite1;
	public Sprite basicSprite2;
	public Sprite basicSprite3;
	public Sprite basicSprite4;
	public Sprite basicSprite5;
	public Sprite basicSprite6;
	
	public Sprite selectedBasicSprite1;
	public Sprite selectedBasicSprite2;
	public Sprite selectedBasicSprite3;
	public Sprite selectedBasicSprite4;
	public Sprite selectedBasicSprite5;
	public Sprite selectedBasicSprite6;
	
	public Transform jailSprite;
	
	/// <summary>
	/// Only the six basic types change the sprite; any other type keeps the current sprite.
	/// </summary>
	public override void UpdateSprite() {
		switch (type) {
		case LevelBlockType.basic_1:
			GetComponent<SpriteRenderer>().sprite = selected ? selectedBasicSprite1 : basicSprite1;
			break;
		case LevelBlockType.basic_2:
			GetComponent<SpriteRenderer>().sprite = selected ? selectedBasicSprite2 : basicSprite2;
			break;
		case LevelBlockType.basic_3:
			GetComponent<SpriteRenderer>().sprite = selected ? selectedBasicSprite3 : basicSprite3;
			break;
		case LevelBlockType.basic_4:
			GetComponent<SpriteRenderer>().sprite = selected ? selectedBasicSprite4 : basicSprite4;
			break;
		case LevelBlockType.basic_5:
			GetComponent<SpriteRenderer>().sprite = selected ? selectedBasicSprite5 : basicSprite5;
			break;
		case LevelBlockType.basic_6:
			GetComponent<SpriteRenderer>().sprite = selected ? selectedBasicSprite6 : basicSprite6;
			break;
		}
	}
	
	private void UpdateMovableSprite() {
		// Becoming movable fades the jail out. Becoming immovable reactivates the jail and sets
		// its alpha back to 1, so a jail that was faded earlier shows fully.
		if (this.movable) {
			board.PlayChocolateParticlesOn(transform.position);
			board.blockChocolateAudio.PlayOneShot (board.blockChocolateAudio.clip);
			this.jailSprite.GetComponent<BFFadeAnimator>().AnimatedFadeOut(false);
		} else {
			this.jailSprite.gameObject.SetActive(true);
            SpriteRenderer rend = this.jailSprite.GetComponent<SpriteRenderer>();
            Color rendCol = rend.material.color;
            rendCol.a = 1.0f;
            rend.material.color = rendCol;
		}
	}
	
	public override LevelBlockType Type {
		get {
			return type;
		}
		set {
			type = value;
			UpdateSprite();
		}
	}
	
	public override bool Movable {
		get {
			return this.movable;	
		}
		set {
			// The change check keeps a repeated set of the same value from replaying the particles
			// and sound.
			if (this.movable != value) {
				this.movable = value;
				UpdateMovableSprite();
			}
		}
	}
}
