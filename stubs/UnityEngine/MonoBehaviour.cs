// Stand-in for the Unity engine's MonoBehaviour, coroutines and yield instructions (not Unity itself).
using System;
using System.Collections;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName) {
			var e = Host.Call(this, methodName, new object[0], true) as IEnumerator;
			if (e == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Host.StartCoroutine(this, e);
		}
		public void StopAllCoroutines() { Host.StopCoroutines(this); }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) {
			Host.invokes.Add(new Host.Invocation { owner = this, method = methodName, at = Time.time + time, rate = repeatRate });
		}
		public void CancelInvoke(string methodName) { Host.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal float resumeAt;
		internal int frame;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction {
		/// <summary>
		/// Always done in this stub, so a coroutine waiting on it goes on at the next frame, where
		/// Unity's reports whether the real operation has finished.
		/// </summary>
		public virtual bool isDone { get { return true; } }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	// Runs the behaviour in the editor too; a player ignores it.
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
