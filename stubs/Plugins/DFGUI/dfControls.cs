// Stand-in for Daikon Forge GUI's basic controls: panel, label, sprites, progress bar, checkbox, button (not DFGUI itself).
using UnityEngine;

public class dfPanel : dfControl { }

public class dfLabel : dfControl {
	[SerializeField] protected string text = "";
	public string Text { get { return text; } set { text = value; } }
}

public class dfSprite : dfControl {
	[SerializeField] protected dfAtlas atlas;
	[SerializeField] protected string spriteName;
	public dfAtlas Atlas { get { return atlas; } set { atlas = value; } }
	public string SpriteName { get { return spriteName; } set { spriteName = value; } }
}

public class dfRadialSprite : dfSprite {
	[SerializeField] protected float fillAmount = 1f;
	/// <summary>Filled part of the circle, 0 to 1.</summary>
	public float FillAmount { get { return fillAmount; } set { fillAmount = Mathf.Clamp01(value); } }
}

public class dfTextureSprite : dfControl {
	[SerializeField] protected Texture texture;
	public Texture Texture { get { return texture; } set { texture = value; } }
}

public class dfProgressBar : dfControl {
	[SerializeField] protected float rawValue;
	/// <summary>Progress, kept between 0 and 1.</summary>
	public float Value { get { return rawValue; } set { rawValue = Mathf.Clamp01(value); } }
}

/// <summary>A click toggles IsChecked; every change raises the binding "CheckChanged".</summary>
public class dfCheckbox : dfControl {
	[SerializeField] protected bool isChecked;

	public bool IsChecked {
		get { return isChecked; }
		set {
			if (value == isChecked) return;
			isChecked = value;
			dfEventBinding.Raise(this, "CheckChanged", this, value);
		}
	}

	/// <summary>
	/// Click is raised before the box flips, so a click handler still reads the state it had.
	/// </summary>
	protected internal override void OnClick(dfMouseEventArgs args) {
		base.OnClick(args);
		IsChecked = !IsChecked;
	}
}

/// <summary>
/// Button whose state follows the mouse: Hover between enter and leave, Pressed while down,
/// Disabled while IsEnabled is off. The background drawn is picked from the atlas by state.
/// </summary>
public class dfButton : dfControl {
	public enum ButtonState { Default, Focus, Hover, Pressed, Disabled }

	[SerializeField] protected dfAtlas atlas;
	[SerializeField] protected string backgroundSprite, focusSprite, hoverSprite, pressedSprite, disabledSprite;
	[SerializeField] protected string text = "";
	protected ButtonState state;
	bool hovering;

	public dfAtlas Atlas { get { return atlas; } set { atlas = value; } }
	public string Text { get { return text; } set { text = value; } }
	public string BackgroundSprite { get { return backgroundSprite; } set { backgroundSprite = value; } }
	public string PressedSprite { get { return pressedSprite; } set { pressedSprite = value; } }

	/// <summary>The state's sprite; a state without a sprite name uses the background sprite.</summary>
	protected internal virtual dfAtlas.ItemInfo getBackgroundSprite() {
		if (atlas == null) return null;
		string name = null;
		switch (state) {
			case ButtonState.Focus: name = focusSprite; break;
			case ButtonState.Hover: name = hoverSprite; break;
			case ButtonState.Pressed: name = pressedSprite; break;
			case ButtonState.Disabled: name = disabledSprite; break;
		}
		return atlas[string.IsNullOrEmpty(name) ? backgroundSprite : name];
	}

	protected internal override void OnIsEnabledChanged() {
		state = isEnabled ? (hovering ? ButtonState.Hover : ButtonState.Default) : ButtonState.Disabled;
	}

	protected internal override void OnMouseEnter(dfMouseEventArgs args) {
		hovering = true;
		if (IsEnabled && state != ButtonState.Pressed) state = ButtonState.Hover;
		base.OnMouseEnter(args);
	}

	protected internal override void OnMouseLeave(dfMouseEventArgs args) {
		hovering = false;
		if (IsEnabled) state = ButtonState.Default;
		base.OnMouseLeave(args);
	}

	protected internal override void OnMouseDown(dfMouseEventArgs args) {
		if (IsEnabled) state = ButtonState.Pressed;
		base.OnMouseDown(args);
	}

	protected internal override void OnMouseUp(dfMouseEventArgs args) {
		if (IsEnabled) state = hovering ? ButtonState.Hover : ButtonState.Default;
		base.OnMouseUp(args);
	}
}
