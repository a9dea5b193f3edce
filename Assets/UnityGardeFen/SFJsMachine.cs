/*
 * Decides which variations apply to the user. A validation script passes or fails a variation, and
 * a key script returns the keys whose conditions hold. On iPhone, CallPluginForScriptsValidation
 * loads every variable and script into a native JavaScript context. The answers come back through
 * SetValidationResult and SetKeyScriptResult, and IsPluginFinished turns true once none are
 * pending. On other platforms, TestValidationScript and TestKeyScripts parse the scripts into
 * "variable comparator 'value'" conditions and check them against SFCVTVariables values. All
 * results stay in static dictionaries for the life of the process.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace UnityGardeFen
{
	//don't forget to add WebView library on iOS, other platforms don't support JS evaluation
	internal class SFJsMachine
	{
		/// <summary>
		/// These comparator tokens are matched as they appear in scripts and are also the keys of
		/// the comparison result maps.
		/// </summary>
		const string GT = ">";
		const string LT = "<";
		const string EQ = "==";
		const string NEQ = "!=";

		//hash of js to test, is used because unity stub is slow to respond
		static Dictionary<string, bool> testedValidationScripts = new Dictionary<string, bool>();
		/// <summary>
		/// Plugin results are keyed by the raw script, parser results by "experiment:script".
		/// </summary>
		static Dictionary<string, List<string>> testedKeyScripts = new Dictionary<string, List<string>>();

		static Dictionary<string, bool> jsToTest = new Dictionary<string, bool>();

		public static void CallPluginForScriptsValidation(List<SFVariation> allVariations)
		{
			if(Application.platform != RuntimePlatform.IPhonePlayer) 
			{
				return;
			}
			//set keys to JS context
			SFUnityJSInterface.EvaluateJavascript("Object.prototype.keys = function() {return Object.keys(this);}", "GardeFen", "MessageFromIOSUnrelated");
			// Each variable becomes a global in the JavaScript context. Values are escaped for
			// single-quoted literals; names are used as they stand.
			foreach(KeyValuePair<string, string> cvt in SFCVTVariables.Instance.ToDictionary(""))
			{
				SFUnityJSInterface.EvaluateJavascript("this."+cvt.Key+" = '"+EscapeJsString(cvt.Value)+"';", "GardeFen", "MessageFromIOSUnrelated");
			}

			//clean scripts
			for( int i = 0; i < allVariations.Count; i++)
			{
				SFVariation variation = allVariations[i];
				// Each variation's own start time is set as experimentStartedOn before its scripts
				// are sent, so its scripts see their experiment's time.
				string experimentStartedOn = SFCVTVariables.Instance.ToDictionary(variation.experimentName)["experimentStartTimes"];
				//set vars specific to experiment
				SFUnityJSInterface.EvaluateJavascript("this.experimentStartedOn = '"+EscapeJsString(experimentStartedOn)+"';", "GardeFen", "MessageFromIOSUnrelated");

				SFUnityJSInterface.EvaluateJavascript(variation._validationScript, "GardeFen", "MessageFromIOS");
				SFUnityJSInterface.EvaluateJavascript(variation._keyScript, "GardeFen", "MessageFromIOS");
				// A script that several variations share becomes one pending entry, matching the
				// per-script result caches.
				jsToTest[variation._validationScript] = true;
				jsToTest[variation._keyScript] = true;
			}
		}

		private static string EscapeJsString(string value)
		{
			// Backslashes are escaped first, so those added for quotes and line breaks are not
			// doubled. Null becomes an empty literal. Example: it's becomes it\'s.
			return (value ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		public static bool IsPluginFinished {
			get {
				// Also true when nothing was sent, as on any platform other than iPhone.
				return jsToTest.Count == 0;
			}
		}

		public static void SetValidationResult(string rawString, bool result)
		{
			testedValidationScripts[rawString] = result;
			jsToTest.Remove(rawString);
		}

		public static void SetKeyScriptResult(string rawString, List<string> results)
		{
			testedKeyScripts[rawString] = results;
			jsToTest.Remove(rawString);
		}

		public static bool TestValidationScript(string rawString, string experimentName)
		{
			// An empty rule lets the variation through.
			if(string.IsNullOrEmpty(rawString))
			{
				return true;
			}

			if(testedValidationScripts.ContainsKey(rawString))
			{
				return testedValidationScripts[rawString];
			}
			// The parser's result depends on the experiment's own variables, so it is kept per
			// experiment; the plugin's results above are kept per script.
			string cacheKey = experimentName + ":" + rawString;
			if(testedValidationScripts.ContainsKey(cacheKey))
			{
				return testedValidationScripts[cacheKey];
			}

			// The parser is not used on iPhone, so a script without a plugin result passes.
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				SFDebug.LogWarning("[Gardefen] Warning, segmentation validation too late, skipping validation"); 
				return true;
			}
			
			// Strips the wrapper. From eval("(a)&&(b)") the prefix eval("( goes here, and the last
			// three characters go next, leaving a)&&(b. That text splits on )&&( into a and b.
			string rawVariation =rawString.Replace("eval(\"(", "");
			rawVariation = rawVariation.Substring(0, rawVariation.Length-3);
				
			string[] conditions = rawVariation.Split(new string[] {")&&("}, StringSplitOptions.RemoveEmptyEntries);
			
			// Every condition must hold, and the first failing one stops the loop.
			bool scriptSuccess = true;
			Dictionary<string, string> allParams = SFCVTVariables.Instance.ToDictionary(experimentName);
			for( int i = 0; i < conditions.Length; i++)
			{
				string oneNode = conditions[i];
				if(!RunBooleanScript(oneNode, allParams))
				{
					scriptSuccess = false;
					break;
				}
			}

			testedValidationScripts.Add(cacheKey, scriptSuccess);
			return scriptSuccess;
		}

		public static List<string> TestKeyScripts(string rawString, string experimentName)
		{
			if(string.IsNullOrEmpty(rawString))
			{
				return new List<string>();
			}

			if(testedKeyScripts.ContainsKey(rawString))
			{
				return testedKeyScripts[rawString];
			}
			string cacheKey = experimentName + ":" + rawString;
			if(testedKeyScripts.ContainsKey(cacheKey))
			{
				return testedKeyScripts[cacheKey];
			}

			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				SFDebug.LogWarning("[Gardefen] Warning, segmentation validation too late, skipping key script validation"); 
				return new List<string>();
			}

			// Only the text before the filter call is parsed, an array such as [{"big":"this.x >
			// '3'"},{"small":"true"}]. Brackets are trimmed, and the text splits on },{ into one
			// node per key.
			string[] pairScriptKey = rawString.Split(
				new string[] {".filter(function(e){return"},
				StringSplitOptions.RemoveEmptyEntries);
			if(pairScriptKey.Length < 1)
			{
				testedKeyScripts[cacheKey] = new List<string>();
				return new List<string>();
			}

			List<string> keys = new List<string>();

			Dictionary<string, string> allParams = SFCVTVariables.Instance.ToDictionary(experimentName);

			// "key":"value", split per node
			string withoutArrayBrackets = pairScriptKey[0].TrimStart(new char[] {'[','{'}).TrimEnd(new char[] {'}',']'});

			string[] manyNodes = withoutArrayBrackets.Split(new string[] {"},{"}, StringSplitOptions.RemoveEmptyEntries);

			for( int i = 0; i < manyNodes.Length; i++)
			{
				string oneNode = manyNodes[i];
				
				// push "key":"something, "value"}
				string[] keyValue = oneNode.Split(new []{':'});
				// A node whose condition also contains a colon, such as a time value, splits into
				// more than two parts and is skipped.
				if(keyValue.Length != 2)
				{
					//log is not aprt of key: value
					continue;
				}
				string jsCondition = keyValue[1];
				string ordKeyValue = keyValue[0];
				
				string withoutQoutesCondition = jsCondition.TrimStart(new char[] {' ','\"'}).TrimEnd(new char[] {' '});
				// Drops the closing quote: "this.x > '3'" becomes this.x > '3'.
				withoutQoutesCondition = withoutQoutesCondition.Substring(0, withoutQoutesCondition.Length-1);
				
				if(RunBooleanScript(withoutQoutesCondition, allParams))
				{
					// Strips escaped quotes, then the outer quotes, so "big" becomes big.
					string removeExcaping = ordKeyValue.Replace("\\\"", "");
					keys.Add (removeExcaping.Trim(new char[] {'\"'}));
				}
			}

			testedKeyScripts[cacheKey] = keys;
			return keys;
		}

		private static bool RunBooleanScript(string script, Dictionary<string, string> allParams)
		{
			string removeExcaping2 = script.Replace("\\\"", "\"");
			if(removeExcaping2 == "true")
			{
				return true;
			}
			
			// At most three parts, so a quoted value with spaces stays whole: this.deviceModel ==
			// 'A B' gives this.deviceModel, == and 'A B'.
			string[] threeParts = removeExcaping2.Split(new char[]{' '}, 3);
			// Every parse, lookup or type problem from here on logs a warning and returns true, so
			// a malformed condition never excludes the user.
			if(threeParts.Length != 3)
			{
				SFDebug.LogWarning("[Gardefen] Warning, error parsing CVT script: "+script); 
				return true;
			}
			
			string variable = threeParts[0];
			string comparator = threeParts[1];
			string condition = threeParts[2];
			if(condition.Length < 2)
			{
				SFDebug.LogWarning("[Gardefen] Warning, error parsing CVT script, wrong condition: "+script); 
				return true;
			}
			
			List<string> availableComparators = new List<string>(){GT, LT, EQ, NEQ};
			if(!availableComparators.Contains (comparator))
			{
				SFDebug.LogWarning ("[Gardefen] Warning, wrong comparator for CVT "+comparator);
				return true;
			}
			
			variable = variable.Replace("this.", "");
			// Removes the surrounding single quotes; the length check above ensures there are at
			// least two characters.
			condition = string.IsNullOrEmpty(condition) ? "" : condition.Substring(1, condition.Length-2); //remove ' and '
			
			if(!allParams.ContainsKey(variable))
			{
				SFDebug.LogWarning ("[Gardefen] Warning, no variable set for CVT " + variable);
				return true;
			}

			string saved = allParams[variable];

			// Both sides are typed the same way. A mismatch, such as a number against a date,
			// passes the condition.
			object varSavedType = TryGuessType(saved);
			object varConditionType = TryGuessType(condition);

			//types have to be the same
			if(varSavedType.GetType() != varConditionType.GetType())
			{
				SFDebug.LogWarning ("[Gardefen] Warning, saved value and condition are different types: "+variable +" - "+saved);
				return true;
			}
			
			// String comparison is the default. The typed comparisons below replace it when both
			// sides parsed as dates, floats or bools.
			Dictionary<string, bool> comparition = CompareStrings(saved, condition);

			if(varSavedType is DateTime)
			{
				DateTime varTime = (DateTime)varSavedType;
				comparition = CompareDates(varTime, (DateTime)varConditionType);
			}
			if(varSavedType is float)
			{
				float varFloat = (float)varSavedType;
				comparition = CompareFloats(varFloat, (float)varConditionType);
			}
			if(varSavedType is bool)
			{
				bool varSavedBool = (bool)varSavedType;
				comparition = CompareBool(varSavedBool, (bool)varConditionType);
			}

			//eval
			return comparition[comparator];
		}

		/// <summary>
		/// Order matters: float before date, so a number such as 5.3 is never read as a date.
		/// Numbers parse in the invariant culture, as the rules write them; dates in the current one.
		/// </summary>
		private static object TryGuessType(string varToTest)
		{
			//try float, if number then OK
			float floatValue;
			if(float.TryParse(varToTest, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
			{
				return floatValue;
			}
			
			DateTime dtValue;
			if(DateTime.TryParse(varToTest, out dtValue))
			{
				return dtValue;
			}
			
			//try bool
			bool boolValue;
			// An empty value, or text that is not a number, date or bool, stays a string.
			if(bool.TryParse(varToTest, out boolValue))
			{
				return boolValue;
			}
			
			//sorry
			return varToTest;
		}

		private static Dictionary<string, bool> CompareDates(DateTime stored, DateTime condition)
		{
			Dictionary<string, bool> result = new Dictionary<string, bool>();
			result[GT] = stored.CompareTo(condition) > 0;
			result[LT] = stored.CompareTo(condition) < 0;
			result[EQ] = stored.CompareTo(condition) == 0;
			result[NEQ] = stored.CompareTo(condition) != 0;
			return result;
		}

		private static Dictionary<string, bool> CompareFloats(float stored, float condition)
		{
			Dictionary<string, bool> result = new Dictionary<string, bool>();
			result[GT] = stored > condition;
			result[LT] = stored < condition;
			result[EQ] = stored == condition;
			result[NEQ] = stored != condition;
			return result;
		}

		private static Dictionary<string, bool> CompareBool(bool stored, bool condition)
		{
			Dictionary<string, bool> result = new Dictionary<string, bool>();
			// Bools have no order, so here, as for strings below, > and < are true exactly when
			// the values differ.
			result[GT] = stored != condition;
			result[LT] = stored != condition;
			result[EQ] = stored == condition;
			result[NEQ] = stored != condition;
			return result;
		}

		private static Dictionary<string, bool> CompareStrings(string stored, string condition)
		{
			Dictionary<string, bool> result = new Dictionary<string, bool>();
			result[GT] = stored != condition;
			result[LT] = stored != condition;
			result[EQ] = stored == condition;
			result[NEQ] = stored != condition;
			return result;
		}
		

	}

}
