using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityGardeFen
{
	/// <summary>
	/// Fetches the experiments from the GardeFen backend and keeps the manifest, a table of variation
	/// objectId to variation, in SFLocalCache. The backend address is a setting: the environment
	/// variable GARDEFEN_BACKEND_URL, http://127.0.0.1:5080/ when it is not set. The request is a GET
	/// of {address}experiments with applicationId, applicationKey, userId, sessionId, since (the
	/// stored mostRecentUpdate, left out with skipCache) and staging=1 with isStaging in the query;
	/// the answer is {userId, sessionId, username, mostRecentUpdate, variations: [...]}, holding only
	/// the variations updated after "since".
	/// </summary>
	internal class SFBackendConnector : MonoBehaviour
	{
		public delegate void BackendCallback(List<SFVariation> variations, Hashtable additionalData);

		private const string BACKEND_URL_SETTING = "GARDEFEN_BACKEND_URL";
		private const string DEFAULT_BACKEND_URL = "http://127.0.0.1:5080/";

		private static SFBackendConnector _instance;
		private SFBackendConnector() {}

		public bool isStaging = false;
		/// <summary>
		/// Fetches every variation and drops the stored manifest instead of merging over it.
		/// </summary>
		public bool skipCache = false;
		public BackendCallback callback;

		public static SFBackendConnector Instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject go = new GameObject();
					go.name = "GardeFenBackend";
					_instance = go.AddComponent<SFBackendConnector>();
					DontDestroyOnLoad(go);
				}
				return _instance;
			}
		}

		public void Init(string applicationId, string applicationKey, int timeoutSeconds)
		{
			StartCoroutine(FetchExperiments(applicationId, applicationKey, timeoutSeconds));
		}

		private IEnumerator FetchExperiments(string applicationId, string applicationKey, int timeoutSeconds)
		{
			string backendUrl = Environment.GetEnvironmentVariable(BACKEND_URL_SETTING);
			if (string.IsNullOrEmpty(backendUrl))
			{
				backendUrl = DEFAULT_BACKEND_URL;
			}
			string url = backendUrl.TrimEnd('/') + "/experiments?applicationId=" + Uri.EscapeDataString(applicationId)
				+ "&applicationKey=" + Uri.EscapeDataString(applicationKey)
				+ "&userId=" + Uri.EscapeDataString(SFLocalCache.Instance.UserId)
				+ "&sessionId=" + Uri.EscapeDataString(SFLocalCache.Instance.BackendSessionId);
			if (!skipCache && SFLocalCache.Instance.MostRecentUpdate != DateTime.MinValue)
			{
				url += "&since=" + Uri.EscapeDataString(SFLocalCache.Instance.MostRecentUpdate.ToString("o"));
			}
			if (isStaging)
			{
				url += "&staging=1";
			}
			SFDebug.LogWarning("[SFBackendConnector] Fetching the experiments from " + backendUrl);

			WWW request = new WWW(url);
			float deadline = Time.realtimeSinceStartup + timeoutSeconds;
			// At least one frame passes, so the callback never runs inside SFManager.Init.
			do
			{
				yield return null;
			} while (!request.isDone && Time.realtimeSinceStartup < deadline);

			if (!request.isDone)
			{
				request.Dispose();
				Finish(new List<SFVariation>(), "Backend timeout after " + timeoutSeconds + " s");
				yield break;
			}
			Hashtable answer = MiniJSON.JsonDecode(request.text) as Hashtable;
			if (request.error != null)
			{
				string refusal = answer != null ? answer["error"] as string : null;
				Finish(new List<SFVariation>(), "Backend error: " + request.error + (refusal != null ? " (" + refusal + ")" : ""));
				yield break;
			}
			if (answer == null || !(answer["variations"] is ArrayList))
			{
				Finish(new List<SFVariation>(), "Backend error: unreadable answer");
				yield break;
			}

			SFLocalCache.Instance.SetUserId(answer["userId"] as string ?? "");
			SFLocalCache.Instance.SetBackendSessionId(answer["sessionId"] as string ?? "");
			SFLocalCache.Instance.SetBackendUsername(answer["username"] as string ?? "");
			Hashtable latestManifest = new Hashtable();
			foreach (object variation in (ArrayList)answer["variations"])
			{
				Hashtable variationHash = variation as Hashtable;
				if (variationHash != null && variationHash["objectId"] is string)
				{
					latestManifest[variationHash["objectId"]] = variationHash;
				}
			}
			List<SFVariation> variations = MergeAndSaveLatestVariations(latestManifest);
			SFLocalCache.Instance.SetLastSyncTime(DateTime.UtcNow);
			DateTime mostRecentUpdate;
			if (DateTime.TryParse(answer["mostRecentUpdate"] as string, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out mostRecentUpdate))
			{
				SFLocalCache.Instance.SetMostRecentUpdate(mostRecentUpdate);
			}
			Finish(variations, null);
		}

		private void Finish(List<SFVariation> variations, string errorMessage)
		{
			if (errorMessage != null)
			{
				SFDebug.LogWarning("[SFBackendConnector] " + errorMessage);
			}
			Hashtable additionalData = new Hashtable();
			additionalData["error"] = errorMessage != null;
			additionalData["errorMessage"] = errorMessage ?? "";
			additionalData["userId"] = SFLocalCache.Instance.UserId;
			if (callback != null)
			{
				callback(variations, additionalData);
			}
		}

		/// <summary>
		/// Entries of latestManifest replace the stored ones with the same objectId; an empty table
		/// gives the stored variations. The result is ordered by objectId.
		/// </summary>
		public List<SFVariation> MergeAndSaveLatestVariations(Hashtable latestManifest)
		{
			Hashtable manifest = skipCache ? null : SFLocalCache.Instance.StoredManifestData;
			if (manifest == null)
			{
				manifest = new Hashtable();
			}
			foreach (DictionaryEntry entry in latestManifest)
			{
				manifest[entry.Key] = entry.Value;
			}
			SFLocalCache.Instance.SetManifestData(manifest);

			List<SFVariation> variations = new List<SFVariation>();
			foreach (string objectId in manifest.Keys.Cast<string>().OrderBy(k => k, StringComparer.Ordinal))
			{
				Hashtable variationHash = manifest[objectId] as Hashtable;
				if (variationHash != null)
				{
					variations.Add(new SFVariation(variationHash));
				}
			}
			return variations;
		}
	}
}
