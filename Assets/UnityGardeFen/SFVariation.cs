/*
 * Holds one variation of an experiment: its data, draw weight, winner and deleted flags, and the
 * validation and key scripts. It is built from a stored or backend Hashtable, as an offline mock,
 * or field by field by SFManager, and ToHashtable turns it back into the stored form. Script
 * verdicts are computed lazily through SFJsMachine and cached per object. Once started, it sends
 * start, goal, timing and end events through SFEvent, tagged with its key-script string, unless it
 * is a winner or tracking is off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using UnityEngine;

namespace UnityGardeFen
{
	public class SFVariation {
		/// <summary>
		/// Goal names used for the events sent by startVariation and endVariation.
		/// </summary>
		private const string VARIATION_START_EVENT = "__start";
		private const string VARIATION_END_EVENT = "__end";
		/// <summary>
		/// Data keys with this prefix hold a table of language to value; LocaliseData copies the
		/// chosen language under the key without the prefix.
		/// </summary>
		private const string VARIATION_LOCALISATION_PREFIX = "__sf_localised_";
		private const string VARIATION_VALIDATION_SCRIPTS = "validationScript";
		private const string VARIATION_KEY_SCRIPT = "keyScript";
		/// <summary>
		/// Sentinel object ids that mark mocks; isOfflineVariation and isFailedCVT compare against
		/// them.
		/// </summary>
		private const string OFFLINE_VARIATION_ID = "offlineVariation";
		private const string OFFLINE_VARIATION_FAILED_VALIDATION = "offlineVariationFailedValidation";

		internal bool doNotTrack = false;
		internal bool isDeleted = false;
		private bool isWinner = false;
		internal float frequency = 0;

		/// <summary>
		/// MinValue means not started: goal and timing tracking are dropped until startVariation
		/// sets a real time.
		/// </summary>
		private DateTime startTime = DateTime.MinValue;
		private bool isLocalised = false;
				
		internal string _validationScript = "";
		private bool? _isValidScript = null;
		internal string _keyScript = "";
		private List<string> _validKeyScripts = null;
		private string debugString = "";

		internal SFVariation(){}

		/// <summary>
		/// Every key is optional and falls back to an empty or false default; "data" that is not a
		/// Hashtable becomes null.
		/// </summary>
		internal SFVariation(Hashtable storedData)
		{
			variationData = storedData.Contains ("data") ? storedData ["data"] as Hashtable : new Hashtable();
			objectId = storedData.Contains ("objectId") ? storedData ["objectId"] as string : "";
			name = storedData.Contains ("name") ? storedData ["name"] as string : "";
			experimentName = storedData.Contains ("experimentName") ? storedData ["experimentName"] as string : "";
			isDeleted = storedData.Contains ("is_deleted") ? Convert.ToBoolean (storedData ["is_deleted"]) : false;
			isWinner = storedData.Contains ("is_winner") ? Convert.ToBoolean (storedData ["is_winner"]) : false;
			frequency	= storedData.Contains ("frequency") ? (float)Convert.ToDouble (storedData ["frequency"]) : 0;
			_keyScript = storedData.Contains (VARIATION_KEY_SCRIPT) ? storedData [VARIATION_KEY_SCRIPT] as string : "";
			_validationScript = storedData.Contains (VARIATION_VALIDATION_SCRIPTS) ? storedData [VARIATION_VALIDATION_SCRIPTS] as string : "";
		}
		public string experimentName { get; internal set; }
		public string name { get; internal set; }
		internal string objectId { get; set; }
		internal Hashtable variationData { get; set; }
		/// <summary>
		/// Switching the id turns an offline mock into a failed-validation mock.
		/// </summary>
		internal void SetAsFailedValidation()
		{
			objectId = OFFLINE_VARIATION_FAILED_VALIDATION;
			name = OFFLINE_VARIATION_FAILED_VALIDATION;
		}


		/// <summary>
		/// A mock has empty data and zero frequency, so it carries no content and would never win a
		/// weighted draw.
		/// </summary>
		internal static SFVariation OfflineVariationMock(string experimentName)
		{
			SFVariation mock = new SFVariation();
			mock.experimentName = experimentName;
			mock.variationData = new Hashtable();
			mock.objectId = OFFLINE_VARIATION_ID;
			mock.name = OFFLINE_VARIATION_ID;
			mock.frequency = 0;
			mock.isDeleted = false;
			
			return mock;
		}
		
		/// <summary>
		/// A value that is not a string reaches the helper as null.
		/// </summary>
		public SFVariationHelper VariationData(string fieldName)
		{
			return new SFVariationHelper(variationData[fieldName] as string);
		}

		private static int VARIATION_LOCALISATION_PREFIX_LENGHT = VARIATION_LOCALISATION_PREFIX.Length;
		/// <summary>
		/// The verdict is computed once and cached; a null answer counts as valid but is not
		/// cached, so the next read asks again.
		/// </summary>
		public bool isValidScript
		{
			get
			{
				if(_isValidScript == null)
				{
					_isValidScript = SFJsMachine.TestValidationScript(_validationScript, experimentName);
				}
				return _isValidScript ?? true;
			}
		}
		/// <summary>
		/// Computed on first read and cached once non-null.
		/// </summary>
		public List<string> validKeyScripts {
			get {
				if (_validKeyScripts == null) {
					_validKeyScripts = SFJsMachine.TestKeyScripts (_keyScript, experimentName);
				}
				return _validKeyScripts;
			}
		}
		/// <summary>
		/// Each key is URI-escaped and the keys are joined with commas, e.g. "new user" and "ios"
		/// give "new%20user,ios"; escaping also turns commas inside a key into %2C. An empty list
		/// gives "__sf_noSplitKey".
		/// </summary>
		public string ValidKeyScriptsToGAString
		{
			get {
                StringBuilder builder = new StringBuilder();
                //escape keys to remove spaces or other potentially conflicting characters from keys
                var escapedKeys = validKeyScripts.Select(x => Uri.EscapeDataString(x)).ToList();
                builder.Append (String.Join (",", escapedKeys.ToArray ()));
				if (builder.Length == 0) {
					builder.Append ("__sf_noSplitKey");
				}
				return builder.ToString ();
			}
		}

		/// <summary>
		/// A winner only counts for this user when its validation script passes.
		/// </summary>
		internal bool isWinnerInSegment
		{
			get
			{
				if(!isWinner)
				{
					return false;
				}
				return isValidScript;
			}
		}
		
		public void trackGoal(string goalName)
		{
			trackQuantifiedGoal (goalName, 1);
		}


		/// <summary>
		/// Measures milliseconds since startVariation; if it was never started the overload below
		/// drops the event anyway.
		/// </summary>
		public void trackTime(string goalName)
		{  
			trackTime(goalName, (SFDateTime.UtcNow - startTime).TotalMilliseconds);
		}
		public void trackTime(string goalName, double arbitraryTime)
		{
			if(doNotTrack)
			{
				return;
			}
			if(isWinner)
			{
				return;
			}
			if (startTime == DateTime.MinValue)
			{
				return;
			}
			
			SFEvent.TrackTiming(experimentName, arbitraryTime, goalName, name, ValidKeyScriptsToGAString);
			SFDebug.LogWarning("[SFVariation] Tracked Time: " + experimentName + ", " + arbitraryTime + ", " + goalName + ", " + name);
		}
		
		public void trackQuantifiedGoal(string goalName, int qty)
		{
			if(doNotTrack)
			{
				return;
			}
			if (isWinner)
			{
				return;
			}
			if (startTime == DateTime.MinValue)
			{
				return;
			}
			
			
			
			SFEvent.TrackEvent(experimentName, name, goalName, qty, ValidKeyScriptsToGAString);
			SFDebug.LogWarning("[SFVariation] Tracked Goal: " + experimentName + ", " + name + ", " + goalName + ", " + qty);
		}
		
		
		/// <summary>
		/// The start time is set before the start goal is tracked, otherwise the not-started check
		/// in trackQuantifiedGoal would drop the start event.
		/// </summary>
		internal void startVariation()
		{
			if (doNotTrack)
			{
				return;
			}

			startTime = SFDateTime.UtcNow;
			trackGoal(VARIATION_START_EVENT);
		}

		/// <summary>
		/// An empty or null language skips localisation.
		/// </summary>
		internal void startVariation(string language)
		{
			if(!string.IsNullOrEmpty(language))
			{
				LocaliseData(language);
			}
			startVariation();
		}

		/// <summary>
		/// Example: "__sf_localised_title" holding {"en":"Hi","fr":"Salut"} with language "fr" sets
		/// data "title" to "Salut". Matching keys are collected first because writing to the table
		/// while enumerating it would throw. A missing language leaves the plain key as it was, and
		/// the pass runs only once per object.
		/// </summary>
		private void LocaliseData(string language)
		{
			if(isLocalised)
			{
				return;
			}
			
			List<string> locKeys = new List<string>();
			foreach(string key in variationData.Keys)
			{
				if(!key.StartsWith(VARIATION_LOCALISATION_PREFIX))
				{
					continue;
				}
				locKeys.Add(key);
			}
			
			foreach(string locKey in locKeys)
			{
				Hashtable locKeyHash = new Hashtable();
				if(variationData[locKey] is Hashtable)
				{
					locKeyHash = variationData[locKey] as Hashtable;
				}
				
				if(locKeyHash.Count == 0)
				{
					continue;
				}
				
				
				string singleLocKey = locKey.Substring(VARIATION_LOCALISATION_PREFIX_LENGHT);
				
				foreach(string lang in locKeyHash.Keys)
				{
					if(lang == language)
					{
						variationData[singleLocKey] = locKeyHash[language];
						break;
					}
				}
				
			}
			isLocalised = true;
		}
		
		/// <summary>
		/// The end goal is tracked before the start time is cleared, since a cleared time would
		/// make the tracking call drop it.
		/// </summary>
		public void endVariation()
		{
			if (doNotTrack)
			{
				return;
			}

			trackGoal(VARIATION_END_EVENT);
			startTime = DateTime.MinValue;
		}

		internal bool isOfflineVariation
		{
			get
			{
				return objectId == OFFLINE_VARIATION_ID;
			}
		}

		internal bool isFailedCVT
		{
			get
			{
				return objectId == OFFLINE_VARIATION_FAILED_VALIDATION;
			}
		}


		/// <summary>
		/// Calls are removed unless DEBUG is defined; it only fills debugString for ToString.
		/// </summary>
		[Conditional("DEBUG")]
		private void ToStringDebug()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append ("[SFVariation]");
			builder.Append ("\nname :" + name);
			builder.Append ("\nexperimentName :" + experimentName);
			builder.Append ("\ndata :" + variationData);
			builder.Append ("\nstartTime :" + startTime);
			
			builder.Append ("\nisWinner :" + isWinner);
			builder.Append ("\nisDeleted :" + isDeleted);
			builder.Append ("\nkeyScript :" + _keyScript);
			builder.Append ("\nvalidationScript :" + _validationScript);
			builder.Append ("\nfreq :" + frequency);
			
			if (variationData is Hashtable)
			{
				builder.Append ("\n---- DATA ----");
				foreach (string key in variationData.Keys)
				{
					builder.Append ("\n" + key + ":" + variationData[key]);
					
					if (key.StartsWith (VARIATION_LOCALISATION_PREFIX) && variationData[key] is Hashtable)
					{
						builder.Append ("\n---- LOCALISED DATA ----");
						builder.Append ("\n---- " + key + " ----");
						Hashtable localisedHash = variationData[key] as Hashtable;
						foreach (string lang in localisedHash.Keys)
						{
							builder.Append ("\n" + lang);
						}
					}
				}
			}

			debugString = builder.ToString ();
			
		}

		/// <summary>
		/// debugString stays empty until ToStringDebug has run.
		/// </summary>
		public override string ToString ()
		{
			return base.ToString () + "\n" + debugString;
		}

		/// <summary>
		/// Shape read back by FindSavedVariation, which uses "data", "name", "objectId" and the two scripts.
		/// </summary>
		internal Hashtable ToHashtable()
		{
			// Besides the fields FindSavedVariation reads back, it also writes the experiment
			// name, both flags and the frequency.
			Hashtable variationHashTable = new Hashtable ();
			variationHashTable.Add ("data", variationData);
			variationHashTable.Add ("name", name);
			variationHashTable.Add ("objectId", objectId);
			variationHashTable.Add ("experimentName", experimentName);
			variationHashTable.Add ("isDeleted", isDeleted);
			variationHashTable.Add ("isWinner", isWinner);
			variationHashTable.Add ("frequency", frequency);
			variationHashTable.Add (VARIATION_KEY_SCRIPT, _keyScript);
			variationHashTable.Add (VARIATION_VALIDATION_SCRIPTS, _validationScript);
			return variationHashTable;
		}
	}
}
