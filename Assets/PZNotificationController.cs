/*
 * Only holds references to a notification's labels, checkmark and leave tween.
 */
using UnityEngine;

public class PZNotificationController : MonoBehaviour {
	public dfLabel titleLabel;
	public dfLabel bodyLabel;
	public dfSprite checkmark;
	public dfTweenVector3 leaveTween;
}
