/*
 * Forwards JavaScript evaluation and environment resets to native functions linked into the iOS
 * player, passing a Unity object and method to receive the callback; on every other platform both
 * calls do nothing.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace UnityGardeFen
{
    class SFUnityJSInterface
    {
        /// <summary>
        /// "__Internal" binds to functions statically linked into the player, so the calls are
        /// guarded by the platform check.
        /// </summary>
        [DllImport("__Internal")]
        private static extern void _evaluateJavascript(string javascriptExpression, string objectName, string methodName);
       
        [DllImport("__Internal")]
        private static extern bool _resetJSEnvironment(string objectName, string methodName);
       
        public static void EvaluateJavascript(string javascriptExpression, string callbackObjectName, string callbackMethodName)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _evaluateJavascript(javascriptExpression, callbackObjectName, callbackMethodName);
            }
        }
        
        public static void ResetJavascript(string callbackObjectName, string callbackMethodName)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // The bool result of the reset is discarded.
                _resetJSEnvironment(callbackObjectName, callbackMethodName);
            }
        }
	}
}
