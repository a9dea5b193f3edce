using UnityEngine;

namespace UnityGardeFen
{
	/// <summary>
	/// The SDK's console output: warnings only while isLogEnabled (SFManager's debug option) is on,
	/// LogAlways whatever it is.
	/// </summary>
	internal class SFDebug
	{
		internal static bool isLogEnabled = false;

		public static void LogWarning(object message)
		{
			if(isLogEnabled)
			{
				Debug.LogWarning(message);
			}
		}

		public static void LogAlways(object message)
		{
			Debug.Log(message);
		}
	}
}
