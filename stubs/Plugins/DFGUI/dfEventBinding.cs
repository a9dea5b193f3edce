// Stand-in for Daikon Forge GUI's event binding component, which wires a control's or tween's event to a method (not DFGUI itself).
using UnityEngine;
using System;
using System.Reflection;

/// <summary>
/// Calls Target's method MethodName (any access; with the event's arguments when it takes them,
/// else with none) whenever Source raises EventName: "Click" (controls), "CheckChanged" (dfCheckbox),
/// "TweenCompleted" (tweens, dfTweenGroup). Place it on Source's GameObject or below it. Unlike C#
/// event handlers, bindings survive Instantiate with their references pointed into the clone, so
/// prefabs (AddPrefab) keep them.
/// </summary>
public class dfEventBinding : MonoBehaviour {
	public Component Source;
	public string EventName;
	public Component Target;
	public string MethodName;

	internal static void Raise(Component source, string eventName, params object[] args) {
		foreach (dfEventBinding b in source.GetComponentsInChildren<dfEventBinding>(true)) {
			if (b.Source != source || b.EventName != eventName || b.Target == null || !b.enabled) continue;
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			MethodInfo method = Array.Find(b.Target.GetType().GetMethods(flags), m => m.Name == b.MethodName && m.GetParameters().Length == args.Length)
				?? Array.Find(b.Target.GetType().GetMethods(flags), m => m.Name == b.MethodName && m.GetParameters().Length == 0);
			if (method == null) throw new MissingMethodException(b.Target.GetType().Name, b.MethodName);
			method.Invoke(b.Target, method.GetParameters().Length == 0 ? null : args);
		}
	}
}
