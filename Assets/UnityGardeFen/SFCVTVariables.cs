/*
 * Keeps the values that segmentation rules test: device facts, the session count, a first-run
 * flag, time in app, per-experiment start times and custom values set by callers. ToDictionary
 * turns all of them into one string map for SFJsMachine. InitVariables reads the stored counters
 * from SFLocalCache, records this session and starts the in-app clock. PauseApp measures from the
 * time InitVariables or UnpauseApp set, so InitVariables has to run first. PauseApp, UnpauseApp
 * and StartExperiment write their changes back to the cache.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace UnityGardeFen
{
	internal class SFCVTVariables
	{
		private static readonly SFCVTVariables instance;
		
		private SFCVTVariables()
		{}

		static SFCVTVariables()
		{
			instance = new SFCVTVariables();
		}
		
		public static SFCVTVariables Instance
		{ 
			get
			{ 
				return instance;
			} 
		}
		
		// predefined parameters
		private string UIIdiom = "";
		private string frameworkVersion = "";
		private string deviceModel = "";
		private string deviceName = "";
		private string operatingSystem = "";
		private int numberOfPriorSessions = 0;

		private bool firstRun = true;

		private Hashtable experimentsStartTimes = new Hashtable();
		private TimeSpan timeInApp = TimeSpan.Zero;
		private DateTime appStartTime;

		//apps installed is always one
		private int appsInstalled = 1;

		private Hashtable customVariables = new Hashtable();

		public void InitVariables()
		{
			UIIdiom = CheckUIIdiom();
			frameworkVersion = SFEvent.AppVersion;
			deviceModel = SystemInfo.deviceModel;
			deviceName = SystemInfo.deviceName;
			operatingSystem = SystemInfo.operatingSystem;
			// A stored count of 0, whether nothing is stored yet or the cache is off, leaves
			// firstRun true.
			numberOfPriorSessions = SFLocalCache.Instance.NumberOfSessions;
			if(numberOfPriorSessions > 0)
			{
				firstRun = false;
			}

			// The stored count now includes this session, while the field keeps the earlier count.
			// Example: 3 stored gives numberOfPriorSessions 3, and 4 is stored.
			SFLocalCache.Instance.SetNumberOfSessions(numberOfPriorSessions+1);

			timeInApp = SFLocalCache.Instance.TimeInApp;
			appStartTime = DateTime.UtcNow;

			experimentsStartTimes = SFLocalCache.Instance.ExperimentsStartTimes;

			appsInstalled = 1;

		}

		public void PauseApp()
		{
			// Adds the time since start or the last resume to the cached total, then restarts the
			// clock, so time is not counted twice. The timeInApp field is not changed, so
			// ToDictionary keeps reporting the value read at InitVariables.
			TimeSpan timeFromPause = DateTime.UtcNow - appStartTime;
			appStartTime = DateTime.UtcNow;
			SFLocalCache.Instance.SetTimeInApp(SFLocalCache.Instance.TimeInApp.Add(timeFromPause));
		}

		public void UnpauseApp()
		{
			appStartTime = DateTime.UtcNow;
			// A resume counts as a new session. With 3 prior sessions the field becomes 4 and 5 is
			// stored, so the stored value stays one above the field.
			numberOfPriorSessions++;
			SFLocalCache.Instance.SetNumberOfSessions(numberOfPriorSessions+1);
		}

		public void SetCVTVariable(string variableName, string value)
		{
			customVariables[variableName] = value;
		}

		public void StartExperiment(string experimentName)
		{
			// The first start time wins, and later calls for the same experiment change nothing.
			if(experimentsStartTimes.ContainsKey(experimentName))
			{
				return;
			}

			experimentsStartTimes[experimentName] = DateTime.UtcNow.ToString();
			SFLocalCache.Instance.SetExperimentStartTimes(experimentsStartTimes);
		}

		private string CheckUIIdiom()
		{
			string deviceType = SystemInfo.deviceType.ToString();
			if(deviceType == "Handheld")
			{
				// Uses the shorter screen side, so the result does not depend on rotation.
				float shorterSide = (Screen.width > Screen.height) ? Screen.height : Screen.width;
				
				float pixelDensity = Screen.dpi == 0 ? 160 : Screen.dpi;
				// Converts to density-independent units at 160 dpi; dpi 0 (unknown) is treated as
				// 160. Example: 1080 px at 480 dpi gives 360, so "phone".
				float physicalSize = shorterSide / (pixelDensity / 160);
				
				deviceType = (physicalSize < 600) ? "phone" : "pad";
			}
			
			return deviceType;
		}
		
		public Dictionary<string, string> ToDictionary(string experimentName)
		{             
		    Dictionary<string, string> dict = new Dictionary<string, string>();
		    dict.Add("UIIdiom", UIIdiom);
			dict.Add("frameworkVersion", frameworkVersion);
			dict.Add("deviceModel", deviceModel);
		    dict.Add("deviceName", deviceName);
			dict.Add("operatingSystem", operatingSystem);
		    dict.Add("numberOfPriorSessions", numberOfPriorSessions.ToString());
			dict.Add("firstRun", firstRun.ToString());
			// An experiment with no recorded start reports the current time, so rules on start
			// time treat it as starting now.
			if(experimentsStartTimes.ContainsKey(experimentName))
			{
		    	dict.Add("experimentStartTimes", experimentsStartTimes[experimentName].ToString());
			}
			else
			{
		    	dict.Add("experimentStartTimes", DateTime.UtcNow.ToString());
			}
		    dict.Add("timeInApp", timeInApp.ToString());

			// A custom variable cannot replace a built-in key; the clash is logged and the
			// built-in value is kept.
			foreach (string key in customVariables.Keys)
			{
				if(dict.ContainsKey(key))
				{
					SFDebug.LogWarning("[Gardefen] Warning, CVT duplicated with default params, skipping: "+key);
					continue;
				}

				dict.Add(key, customVariables[key].ToString());
			}
		    
		    return dict;
		}
	}
}
