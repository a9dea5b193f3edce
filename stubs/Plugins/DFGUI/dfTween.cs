// Stand-in for Daikon Forge GUI's tweens: dfTweenPlayableBase, dfTweenComponentBase, dfTweenVector3, dfTweenVector2, dfTweenGroup (not DFGUI itself).
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

public enum dfTweenLoopType { Once, PingPong }

/// <summary>
/// Something that plays over time. When a play runs to its end, every dfEventBinding with EventName
/// "TweenCompleted" on this tween is raised. Stop ends a play without it.
/// </summary>
public abstract class dfTweenPlayableBase : MonoBehaviour {
	public abstract bool IsPlaying { get; }
	public abstract void Play();
	public abstract void Stop();

	protected void onCompleted() {
		dfEventBinding.Raise(this, "TweenCompleted", this);
	}
}

/// <summary>
/// Moves a member of Target from StartValue to EndValue over Length seconds of real time (Time.realtimeSinceStartup,
/// driven by Update), after StartDelay; Play puts the start value at once. Target null means the
/// dfControl on this GameObject; MemberName null means the tween's default member (a property or field).
/// Once ends with the end value and completes; PingPong goes back and forth until stopped.
/// </summary>
public abstract class dfTweenComponentBase : dfTweenPlayableBase {
	public Component Target;
	public string MemberName;
	public float Length = 1f;
	public float StartDelay;
	public dfTweenLoopType LoopType;
	bool playing, reverse;
	float elapsed, last;

	public override bool IsPlaying { get { return playing; } }

	public override void Play() {
		playing = true;
		reverse = false;
		elapsed = 0f;
		last = Time.realtimeSinceStartup;
		apply(0f);
	}

	public override void Stop() { playing = false; }

	void Update() {
		if (!playing) return;
		elapsed += Time.realtimeSinceStartup - last;
		last = Time.realtimeSinceStartup;
		if (elapsed < StartDelay) return;
		float t = Length > 0f ? (elapsed - StartDelay) / Length : 1f;
		if (t < 1f) {
			apply(reverse ? 1f - t : t);
			return;
		}
		apply(reverse ? 0f : 1f);
		if (LoopType == dfTweenLoopType.Once) {
			playing = false;
			onCompleted();
			return;
		}
		if (LoopType == dfTweenLoopType.PingPong) reverse = !reverse;
		elapsed -= Length;
	}

	protected abstract string defaultMember { get; }
	protected abstract void apply(float t);

	protected void setValue(object value) {
		Component target = Target != null ? (Component)Target : GetComponent<dfControl>();
		if (target == null) return;
		string name = string.IsNullOrEmpty(MemberName) ? defaultMember : MemberName;
		BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		PropertyInfo property = target.GetType().GetProperty(name, flags);
		if (property != null) property.SetValue(target, value, null);
		else target.GetType().GetField(name, flags).SetValue(target, value);
	}
}

public abstract class dfTweenComponent<T> : dfTweenComponentBase {
	public T StartValue;
	public T EndValue;
}

/// <summary>Default member: the control's RelativePosition.</summary>
public class dfTweenVector3 : dfTweenComponent<Vector3> {
	protected override string defaultMember { get { return "RelativePosition"; } }
	protected override void apply(float t) { setValue(StartValue + (EndValue - StartValue) * t); }
}

/// <summary>Default member: the control's Size.</summary>
public class dfTweenVector2 : dfTweenComponent<Vector2> {
	protected override string defaultMember { get { return "Size"; } }
	protected override void apply(float t) { setValue(StartValue + (EndValue - StartValue) * t); }
}

/// <summary>Plays its tweens together; completes once none of them is playing any more.</summary>
public class dfTweenGroup : dfTweenPlayableBase {
	public List<dfTweenPlayableBase> Tweens = new List<dfTweenPlayableBase>();
	bool playing;

	public override bool IsPlaying { get { return Tweens.Exists(t => t != null && t.IsPlaying); } }

	public override void Play() {
		foreach (dfTweenPlayableBase tween in Tweens) if (tween != null) tween.Play();
		playing = true;
	}

	public override void Stop() {
		foreach (dfTweenPlayableBase tween in Tweens) if (tween != null) tween.Stop();
		playing = false;
	}

	void Update() {
		if (playing && !IsPlaying) {
			playing = false;
			onCompleted();
		}
	}
}
