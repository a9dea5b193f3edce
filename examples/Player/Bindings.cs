using System.Reflection;
using UnityEngine;

/// <summary>
/// A property binding as a scene holds it: each frame the target's property takes the source's
/// value (text for a string property).
/// </summary>
public class PropertyBinding : MonoBehaviour {
	public Component source;
	public string property;
	public Component target;
	public string targetProperty;

	void Update() {
		Push();
	}

	public void Push() {
		if (!source || !target) return;
		object v = source.GetType().GetProperty(property).GetValue(source, null);
		PropertyInfo p = target.GetType().GetProperty(targetProperty);
		if (p.PropertyType == typeof(string)) v = v == null ? "" : v.ToString();
		if (!Equals(p.GetValue(target, null), v)) p.SetValue(target, v, null);
	}
}

/// <summary>
/// The settings panel's switches as the scene binds them: each checkbox shows its setting when the
/// panel opens, and a change sets it (sound and music on the player, which is saved, notifications in the prefs).
/// </summary>
public class SettingsSwitches : MonoBehaviour {
	public dfCheckbox sound;
	public dfCheckbox music;
	public dfCheckbox notifications;

	void OnEnable() {
		sound.IsChecked = BFPlayer.Instance.soundsEnabled;
		music.IsChecked = BFPlayer.Instance.musicEnabled;
		notifications.IsChecked = BFNotificationsManager.isNotificationEnabled();
	}

	public void SoundChanged(dfControl box, bool on) { BFPlayer.Instance.soundsEnabled = on; BFPlayer.Instance.save(); }
	public void MusicChanged(dfControl box, bool on) { BFPlayer.Instance.musicEnabled = on; BFPlayer.Instance.save(); }
	public void NotificationsChanged(dfControl box, bool on) { BFNotificationsManager.setNotificationEnabled(on); }
}
