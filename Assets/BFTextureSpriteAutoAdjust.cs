/*
 * At Start, sets this sprite's width to the other control's width and scales the height to keep
 * the aspect ratio: 200x100 against width 400 gives 400x200.
 */
using UnityEngine;

public class BFTextureSpriteAutoAdjust : MonoBehaviour {
	public dfControl adjustToControl;
	
	// Use this for initialization
	void Start () {
		dfControl control = GetComponent<dfTextureSprite>();
		Vector2 size = control.Size;
		
		float width = adjustToControl.Size.x;
		control.Width = width;
		control.Height = (width / size.x) * size.y;
	}
}
