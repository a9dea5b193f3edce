/*
 * Plays a flip-book animation on a dfTextureSprite from numbered Sprite resources; call Load, then
 * Play.
 */
using UnityEngine;
using System.Collections;

public class BFTextureSpriteAnimator : MonoBehaviour {
	private ArrayList frames;
	private bool playing;
	public float speed = 6f;
	public bool loops = true;
	private float delta;
	private int frame;
	
	private dfTextureSprite textureSprite;
	
	void Update () {
		if (playing) {
			delta += Time.deltaTime * speed;
			// Advances at most one frame per Update, so speed means frames per second only while
			// it stays below the frame rate.
			if (delta >= 1) {
				delta -= 1f;
				ShowNextFrame();
			}
		}
	}
	
	public void Load (string animName) {
		if (textureSprite == null) textureSprite = GetComponent<dfTextureSprite>();
		frame = 0;
		frames = new ArrayList();
		playing = false;
		delta = 0f;
		for (int i=1;i<100;i++) {
			// Names run from animName0001 to animName0099 and stop at the first missing one. At
			// least frame 0001 must exist, or frames[0] fails.
			string frameName = string.Format("{0}{1:0000}", animName, i);
			Debug.Log(frameName);
			Sprite sprite = Resources.Load(frameName, typeof(Sprite)) as Sprite;
			if (sprite == null) break;
			frames.Add(sprite);
		}
		
		textureSprite.Texture = ((Sprite)frames[0]).texture;
	}
	
	public void Play () {
		playing = true;
		
	}
	
	private void ShowNextFrame () {
		frame++;
		if (frame >= frames.Count) {
			if (loops) {
				frame = 0;
			} else {
				playing = false;
				frame--;
			}
			
		}
		
		textureSprite.Texture = ((Sprite)frames[frame]).texture;
	}
}
