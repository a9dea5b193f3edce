/*
 * Stores SDK state in Unity's PlayerPrefs under fixed keys. This covers sync and update times, the
 * manifest, backend ids, the sampling flag, variation data per experiment, and the session count,
 * time in app and experiment start times read by SFCVTVariables. Each setter writes and saves at
 * once through OptionalSave. While isCacheEnabled is false, most getters return empty or default
 * values and most setters do nothing; the experiment-property pair ignores the flag. Variation
 * data is kept in memory after first use and written back as one JSON table.
 */
using UnityEngine;
using System;
using System.Collections;

namespace UnityGardeFen
{
	internal class SFLocalCache
	{
		// manifest keys
		const string LOCAL_MANIFEST_VERSION = "__sf_app_version";
		const string LOCAL_MANIFEST = "__sf_manifes";
		const string LATEST_UPDATE = "__sf_mostRecentUpdate";
		const string LATEST_SYNC = "__sf_lastSynced";
		const string LOCAL_VARIATIONS = "__sf_loval_variations";

		// local cache keys
		const string IS_SAMPLED = "__sf_sampleCohort";
		const string GOOGLE_CID = "__sf_cid";

		const string PROPERTY_KEY = "__sf_property_for_";
		const string BACKEND_USER_ID = "__sf_uid";
		const string BACKEND_SESSION_ID = "__sf_b_session_id";
		const string BACKEND_USERNAME = "__sf_b_username";

		// CVT keys
		const string CVT_EXPERIMENTS_START_TIMES = "__sf_cvt_experiments_start_times";
		const string CVT_NO_OF_SESSIONS = "__sf_cvt_no_of_sessions";
		const string CVT_TIME_IN_APP = "__sf_time_in_app";

		/// <summary>
		/// In-memory copy of the stored variations table. SetVariationData keeps it current, but a
		/// direct SetLocalVariations call does not.
		/// </summary>
		private static Hashtable _localVariations;

		private static readonly SFLocalCache instance;

		/// <summary>
		/// Read on every call, so switching it takes effect for the next read or write.
		/// </summary>
		internal static bool isCacheEnabled = true;

		private SFLocalCache()
		{}

		static SFLocalCache()
		{
			instance = new SFLocalCache();
		}
		
		public static SFLocalCache Instance
		{ 
			get
			{ 
				return instance;
			} 
		}
		

		public DateTime LastSyncTime
		{
			get {
				if(!isCacheEnabled)
				{
					return DateTime.MinValue;
				}

				if (!HasKey (LATEST_SYNC)) {
					return DateTime.MinValue;
				}
				
				// Times are kept as the decimal text of DateTime.ToBinary, which preserves the
				// Kind; Convert.ToInt64 throws if the stored text is not a number.
				Int64 storedTime = Convert.ToInt64 (GetString (LATEST_SYNC));
				return DateTime.FromBinary (storedTime);
			}
		}
		
		public void SetLastSyncTime(DateTime syncTime)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetString(LATEST_SYNC, syncTime.ToBinary ().ToString ());
			OptionalSave ();
		}

		public DateTime MostRecentUpdate {
			get {
				if(!isCacheEnabled)
				{
					return DateTime.MinValue;
				}

				if (!HasKey (LATEST_UPDATE)) {
					return DateTime.MinValue;
				}
				
				Int64 storedTime = Convert.ToInt64 (GetString (LATEST_UPDATE));
				return DateTime.FromBinary (storedTime);
			}
		}
		
		public void SetMostRecentUpdate(DateTime updateTime)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetString(LATEST_UPDATE, updateTime.ToBinary ().ToString ());
			OptionalSave ();
		}
		
		public string StoredAppVersion
		{
			get {
				if(!isCacheEnabled)
				{
					return "";
				}

				return GetString(LOCAL_MANIFEST_VERSION);
			}
		}
		
		public void SetAppVesion(string appVersion)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetString(LOCAL_MANIFEST_VERSION, appVersion);
			OptionalSave ();
		}

		public Hashtable StoredManifestData {
			get {
				if(!isCacheEnabled)
				{
					return new Hashtable();
				}

				// There is no HasKey check here, unlike the other JSON getters, so the decode runs
				// on whatever GetString returns for a missing key.
				return (Hashtable)MiniJSON.JsonDecode (GetString (LOCAL_MANIFEST));
			}
		}
		
		public void SetManifestData(Hashtable newManifest)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetString(LOCAL_MANIFEST, MiniJSON.JsonEncode (newManifest));
			OptionalSave ();
		}
		
		public string UserId
		{
			get {
				if(!isCacheEnabled)
				{
					return "";
				}

				return GetString(BACKEND_USER_ID);
			}
		}
		
		public void SetUserId(string _uid)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetString(BACKEND_USER_ID, _uid);
			OptionalSave ();
		}
		
		public string BackendSessionId
		{
			get {
				if(!isCacheEnabled)
				{
					return "";
				}

				return GetString(BACKEND_SESSION_ID);
			}
		}
		
		public void SetBackendSessionId(string _s_id)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetString(BACKEND_SESSION_ID, _s_id);
			OptionalSave ();
		}
		
		public void SetBackendUsername(string _s_username)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetString(BACKEND_USERNAME, _s_username);
			OptionalSave ();
		}
		
		public string BackendUsername
		{
			get {
				if(!isCacheEnabled)
				{
					return "";
				}

				return GetString(BACKEND_USERNAME);
			}
		}
		
		public bool IsTestedForSample
		{
			get {
				if(!isCacheEnabled)
				{
					return false;
				}

				// The key's presence, not its value, means sampling was decided; IsSampledUser
				// then reads 1 or 0.
				return HasKey (IS_SAMPLED);
			}
		}

		public bool IsSampledUser
		{
			get
			{
				if(!isCacheEnabled)
				{
					return false;
				}

				if (!IsTestedForSample) 
				{
					return false;
				}

				return GetInt(IS_SAMPLED) != 0;
			}
		}

		public void SetSampledUser(bool isSampled)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetInt(IS_SAMPLED, isSampled ? 1 : 0);
			OptionalSave ();
		}

		public string GoogleCID
		{
			get
			{
				if(!isCacheEnabled)
				{
					// With the cache off, every read returns a fresh random id.
					return System.Guid.NewGuid ().ToString ();
				}

				return GetString(GOOGLE_CID);
			}
		}

		public void SetGoogleCID(string cid)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetString(GOOGLE_CID, cid);
			OptionalSave ();
		}

		/// <summary>
		/// Resets the session, username, sync and update times and the manifest. The user id,
		/// sampling flag, variations and counters are kept. Each setter checks the flag, so with
		/// the cache off nothing changes.
		/// </summary>
		public void CleanData()
		{
			SetBackendSessionId(""); 
			SetBackendUsername(""); 
			SetLastSyncTime(DateTime.MinValue);
			SetManifestData(new Hashtable());
			SetMostRecentUpdate(DateTime.MinValue);
		}

		public void SetVariationData(Hashtable variationData, string experimentName)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			string storeKey = KeyForExperimentData(experimentName);

			//update in memory value first, that he is always up to date
			if(_localVariations == null)
			{
				_localVariations = LocalVariations;
			}

			// The whole table is encoded and saved, not just this entry.
			_localVariations[storeKey] = variationData;

			//save to playerprefs
			SetLocalVariations(_localVariations);
		}

		public Hashtable GetVariationDataForExperiment(string experimentName)
		{
			if(!isCacheEnabled)
			{
				return new Hashtable();
			}

			if(_localVariations == null)
			{
				_localVariations = LocalVariations;
			}

			string storeKey = KeyForExperimentData(experimentName);
			if(_localVariations.ContainsKey(storeKey))
			{
				// The as cast yields null if the stored entry is not a Hashtable.
				return _localVariations[storeKey] as Hashtable;
			}

			//this should never happen
			if(!HasKey (storeKey))
			{
				return null;
			}

			Hashtable parsedResult = (Hashtable)MiniJSON.JsonDecode(GetString(KeyForExperimentData(experimentName)));
			if(parsedResult == null)
			{
				SFDebug.LogWarning("[SFManager] Error parsing saved variation!");
				SFDebug.LogWarning("[SFManager] Saved json:"+GetString(KeyForExperimentData(experimentName)));
			}

			return parsedResult;
		}

		private string KeyForExperimentData(string experimentName)
		{
			return "__sf_experiment_data_"+experimentName;
		}

		public Hashtable LocalVariations {
			get {
				if(!isCacheEnabled)
				{
					return new Hashtable();
				}

				if (!HasKey (LOCAL_VARIATIONS)) {
					return new Hashtable();
				}
				
				return (Hashtable)MiniJSON.JsonDecode (GetString (LOCAL_VARIATIONS));
			}
		}
		
		public void SetLocalVariations(Hashtable newVariations)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetString(LOCAL_VARIATIONS, MiniJSON.JsonEncode (newVariations));
			OptionalSave ();
		}

		/// <summary>
		/// Unlike the other accessors, this pair reads and writes PlayerPrefs even while the cache
		/// is off.
		/// </summary>
		public string PropertyForExperimentNamed(string experimentName)
		{
			return GetString(PROPERTY_KEY + experimentName);
		}

		public void SetPropertyForExperimentNamed(string property, string experimentName)
		{
			SetString(PROPERTY_KEY + experimentName, property);
			OptionalSave ();
		}

		private void OptionalSave()
		{
			// Every setter ends here, so each write is flushed to disk right away.
			Save();
		}

		//Number of sessions
		public int NumberOfSessions
		{
			get {
				if(!isCacheEnabled)
				{
					return 0;
				}
				if (!HasKey (CVT_NO_OF_SESSIONS)) {
					return 0;
				}
				
				return GetInt(CVT_NO_OF_SESSIONS);
			}
		}
		
		public void SetNumberOfSessions(int newNumberOfSessions)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetInt(CVT_NO_OF_SESSIONS, newNumberOfSessions);
			OptionalSave ();
		}

		//Time in app
		public TimeSpan TimeInApp
		{
			get {
				if(!isCacheEnabled)
				{
					return TimeSpan.Zero;
				}
				if (!HasKey (CVT_TIME_IN_APP)) {
					return TimeSpan.Zero;
				}
				
				string storedTime = GetString(CVT_TIME_IN_APP);
				
				TimeSpan ts;
				// A value that fails to parse leaves ts at TimeSpan.Zero.
				TimeSpan.TryParse (storedTime, out ts);
				return ts;
			}
		}
		
		public void SetTimeInApp(TimeSpan newTime)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetString(CVT_TIME_IN_APP, newTime.ToString ());
			OptionalSave ();
		}

		//experiment start times
		public void SetExperimentStartTimes(Hashtable newTimes)
		{
			if(!isCacheEnabled)
			{
				return;
			}

			SetString(CVT_EXPERIMENTS_START_TIMES, MiniJSON.JsonEncode (newTimes));
			OptionalSave ();
		}
		
		public Hashtable ExperimentsStartTimes {
			get {
				if(!isCacheEnabled)
				{
					return new Hashtable();
				}

				//if this is the first time
				if (!HasKey (CVT_EXPERIMENTS_START_TIMES)) {
					return new Hashtable();
				}
				
				return (Hashtable)MiniJSON.JsonDecode (GetString (CVT_EXPERIMENTS_START_TIMES));
			}
		}

		//low level methods
		private bool HasKey(string key)
		{
			return PlayerPrefs.HasKey (key);
		}
		
		private string GetString(string key)
		{
			return PlayerPrefs.GetString (key);
		}
		
		private int GetInt(string key)
		{
			return PlayerPrefs.GetInt (key);
		}

		private void SetString(string key, string value)
		{
			PlayerPrefs.SetString (key, value);
		}
		
		private void SetInt(string key, int value)
		{
			PlayerPrefs.SetInt (key, value);
		}
		
		private void Save()
		{
			PlayerPrefs.Save ();
		}
	}
}
