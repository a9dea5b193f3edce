/*
 * Sends analytics hits for events and timings to a Measurement Protocol collector. In the web
 * player it goes through the page's JavaScript tracker; everywhere else it sends GET requests run
 * as coroutines. Init must run first: it stores the app name, debug flag and coroutine starter,
 * picks GUA_ID, and computes the resolution and language strings that every request carries. Each
 * overload without a property resolves one and delegates to the full overload, which validates its
 * input, builds parameters from GetGAParams, appends the cd2 pair and hands the URL to WWWRequest.
 * Once WWWRequest sets the static IsWebPlayerEditor flag, all later requests stop before sending.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityGardeFen
{
	internal class SFEvent
	{
		// The address is a setting, as the backend's is: the environment variable GARDEFEN_COLLECT_URL,
		// the Measurement Protocol's own when it is not set.
		private const string GUA_URL_SETTING = "GARDEFEN_COLLECT_URL";
		/// <summary>
		/// Read on every request, so a change to the variable takes effect on the next hit; an
		/// empty value counts as unset.
		/// </summary>
		private static string GUA_URL
		{
			get {
				string url = Environment.GetEnvironmentVariable(GUA_URL_SETTING);
				return string.IsNullOrEmpty(url) ? "http://www.google-analytics.com/collect" : url;
			}
		}
		/// <summary>
		/// cd2 carries the caller's dimension string through CalculateSplitKey, and cd3 carries the
		/// NO_OVERFLOW marker; the web-player path sets dimension2 and dimension3 to the same
		/// values.
		/// </summary>
		private static string GUA_CD_ID = "cd2";
		private static string GUA_CD_ID_2 = "cd3";
		private static string NO_OVERFLOW = "__sf_noOverflow";
		
		/// <summary>
		/// WWWRequest matches these by substring against request.error and ArgumentException
		/// messages.
		/// </summary>
		private static string GUA_EDITOR_WEBPLAYER_ERROR = "Rejected because no crossdomain.xml policy file was found";
		private static string GUA_EDITOR_WEBPLAYER_EXCEPTION = "Cannot overwrite header: User-Agent";
		/// <summary>
		/// Set once either marker is seen and never cleared, so every later WWWRequest ends before
		/// sending.
		/// </summary>
		private static bool IsWebPlayerEditor = false;

		private static string PRODUCTION_GUA_ID = "UA-00000000-1";
		private static string DEBUG_GUA_ID = "UA-00000000-2";
		private static string STAGING_GUA_ID = "UA-00000000-3";
		/// <summary>
		/// Only the page script in Init reads this; native requests take their tid from the
		/// property argument instead.
		/// </summary>
		private static string GUA_ID = DEBUG_GUA_ID;
		
		/// <summary>
		/// Holds the last URL built by the native path; the web-player path leaves it unchanged.
		/// </summary>
		internal static string LatestRequestUrl;
		internal static string AppName;
		internal static string AppVersion;
		internal static string ResolutionString = "";
		internal static string LanguageISOString = "";
		
		internal static bool IsWebPlayer = false;
		internal static bool IsStaging = false;
		internal static bool IsDebug = false;
		/// <summary>
		/// Supplied by Init; DoWWWRequest invokes it without a null check, so a native hit sent
		/// before Init throws.
		/// </summary>
		internal static Func<IEnumerator, Coroutine> BeginCoroutine;
		
		private static string _cid = "";
		
		private static string cid
		{
			get {
				// Lookup order is memory, then SFLocalCache; only when both are empty is a new
				// GUID generated and stored, so later runs reuse it if the cache returns it.
				if(string.IsNullOrEmpty(_cid))
				{
					_cid = SFLocalCache.Instance.GoogleCID;
					if(string.IsNullOrEmpty(_cid))
					{
						_cid = Guid.NewGuid().ToString();
						SFLocalCache.Instance.SetGoogleCID(_cid);
					}
				}
				return _cid;
			}
		}
		
		/// <summary>
		/// Staging wins over debug: with both IsStaging and IsDebug true, the staging id is
		/// returned.
		/// </summary>
		internal static string DefaultPropertyId() { return IsStaging ? STAGING_GUA_ID : IsDebug ? DEBUG_GUA_ID : PRODUCTION_GUA_ID; }
		/// <summary>
		/// In debug, hits always go to the default property and experiment-specific properties are
		/// ignored.
		/// </summary>
		internal static bool UseExperimentPropertyWhenAvailable() { return IsDebug ? false : true; }
		
		/// <summary>
		/// Keys are SystemLanguage names as ToString() gives them; LanguageToISO passes any name
		/// not listed through unchanged.
		/// </summary>
		private static Dictionary<String, String> nameToIso = new Dictionary<string, string>()
		{
			{ "Afrikaans" , "af" },                  
		    {"Albanian",    "sq"},
		    {"Arabic",      "ar-sa"},
		    {"Basque" ,     "eu"},
		    {"Bulgarian" ,  "bg"},
		    {"Belarusian" , "be"},
		    {"Catalan" ,    "ca"},
		    {"Chinese" ,    "zh-cn"},
		    {"Croatian" ,   "hr"},
		    {"Czech" ,      "cs"},
		    {"Danish" ,     "da"},
		    {"Dutch" ,      "nl"},
		    {"English" ,    "en"},
		    {"Estonian" ,   "et"},
		    {"Faeroese" ,   "fo"},
		    {"Farsi" ,      "fa"},
		    {"Finnish" ,    "fi"},
		    {"French" ,     "fr"},
		    {"Gaelic" ,     "gd"},
		    {"Irish" ,      "ga"},
		    {"German" ,     "de"},
		    {"Greek" ,      "el"},
		    {"Hebrew" ,     "he"},
		    {"Hindi" ,      "hi"},
		    {"Hungarian" ,  "hu"},
		    {"Icelandic" ,  "is"},
		    {"Indonesian" , "id"},
		    {"Italian" ,    "it"},
		    {"Japanese" ,   "ja"}, 
		    {"Korean" ,     "ko"},
		    {"Latvian" ,    "lv"},
		    {"Lithuanian" , "lt"},
		    {"Macedonian" , "mk"},
		    {"Malaysian" ,  "ms"}, 
		    {"Maltese" ,    "mt"},
		    {"Norwegian" ,  "no"},
		    {"Polish" ,     "pl"},
		    {"Portuguese" , "pt"},
		    {"Rhaeto-Romanic" ,  "rm"},
		    {"Romanian" ,   "ro"},
		    {"Russian" ,    "ru"},
		    {"Sami" ,       "sz"},
		    {"Serbian" ,    "sr"},
		    {"Slovak" ,     "sk"},
		    {"Slovenian" ,  "sl"},
		    {"Sorbian" ,    "sb"},
		    {"Spanish" ,    "es"},
		    {"Sutu" ,       "sx"},
		    {"Swedish" ,    "sv"},
		    {"Thai" ,       "th"},
		    {"Tsonga" ,     "ts"},
		    {"Tswana" ,     "tn"},
		    {"Turkish" ,    "tr"},
		    {"Ukrainian" ,  "uk"},
		    {"Urdu" ,       "ur"},
		    {"Venda" ,      "ve"},
		    {"Vietnamese" , "vi"},
		    {"Xhosa" ,      "xh"},
		    {"Yiddish" ,    "ji"},
		    {"Zulu" ,       "zu"}
		};
		
		/// <summary>
		/// GUA_ID is chosen only after IsDebug is set. IsStaging, IsWebPlayer and AppVersion must
		/// already be set, because this call reads them.
		/// </summary>
		internal static void Init(string appName, bool isDebug, Func<IEnumerator,Coroutine> coroutineStarter)
		{
			AppName = appName;
			BeginCoroutine = coroutineStarter;
			IsDebug = isDebug;
            GUA_ID = DefaultPropertyId();
			
			// Calculate resolution string
			ResolutionString = String.Format("{0}x{1}", Screen.currentResolution.width,Screen.currentResolution.height);
			
			// Calculate language string
			LanguageISOString = LanguageToISO(Application.systemLanguage.ToString());
			// The page tracker is named 'gardefen'; every ExternalCall below addresses it by that
			// name.
			if(IsWebPlayer)
			{
				// Send init script to JS
				String js = "(function(i,s,o,g,r,a,m){i['GoogleAnalyticsObject']=r;i[r]=i[r]||function(){(i[r].q=i[r].q||[]).push(arguments)},i[r].l=1*new Date();a=s.createElement(o),m=s.getElementsByTagName(o)[0];a.async=1;a.src=g;m.parentNode.insertBefore(a,m)})(window,document,'script','//www.google-analytics.com/analytics.js','ga');ga('create', '" + GUA_ID + "', {'name':'gardefen'});ga('gardefen.set', 'appName', '" + AppName + "');ga('gardefen.set', 'appVersion', '" + AppVersion + "');";
				// The script loads the tracker, creates it with GUA_ID and sets appName and
				// appVersion; a null AppVersion concatenates as an empty string.
				Application.ExternalEval(js);
			}
		}
		
		/// <summary>
		/// A non-empty experiment property for the category is used unless in debug; otherwise the
		/// default property is used. For example, with IsDebug false and the cache holding a
		/// property for category "Shop", the hit goes to that property.
		/// </summary>
		internal static void TrackEvent(string eventCategory, string eventAction, string eventLabel, int eventValue, string customDimensionsString)
		{
			if(UseExperimentPropertyWhenAvailable() && SFLocalCache.Instance.PropertyForExperimentNamed(eventCategory).Length > 0)
			{
				TrackEvent(eventCategory, eventAction, eventLabel, eventValue, customDimensionsString, SFLocalCache.Instance.PropertyForExperimentNamed(eventCategory));
			}
			else
			{
				TrackEvent(eventCategory, eventAction, eventLabel, eventValue, customDimensionsString, DefaultPropertyId());
			}
		}

		internal static void TrackEvent(string eventCategory, string eventAction, string eventLabel, int eventValue, string customDimensionsString, string property)
		{	
			// A value of zero is allowed; only an empty category, action or label drops the hit,
			// with a warning.
			if(string.IsNullOrEmpty(eventCategory) || string.IsNullOrEmpty(eventAction) || string.IsNullOrEmpty(eventLabel))
			{
				SFDebug.LogWarning("[SYDENOR] Warning, params to sent are empty");
				return;
			}
            
			if(IsWebPlayer)
			{
				// Values set on the tracker persist, so dimension2 and dimension3 apply to this
				// send and to later ones from the page.
				Application.ExternalCall("ga", "gardefen.set", "dimension2", customDimensionsString);
				Application.ExternalCall("ga", "gardefen.set", "dimension3", NO_OVERFLOW);
				Application.ExternalCall("ga", "gardefen.send", "event", eventCategory, eventAction, eventLabel, eventValue);
			}
			else
			{
				// Dictionary.Add throws on a duplicate key, so no key added here may also come
				// from GetGAParams.
				Dictionary<string,string> gaParams = GetGAParams(property);
				gaParams.Add("t","event");
				gaParams.Add("ec", eventCategory);
				gaParams.Add("ea", eventAction);
				gaParams.Add("el", eventLabel);
				gaParams.Add("ev", eventValue.ToString());
				gaParams.Add(GUA_CD_ID_2, NO_OVERFLOW);
				
				// EscapeDataString throws on null, so every value must be set, AppVersion
				// included.
				var pairs = gaParams.Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value)).ToList();
				string url = GUA_URL + "?" + string.Join("&", pairs.ToArray());
				// The dimension string is appended as given, without escaping, so it must already
				// be URL-safe.
				url += CalculateSplitKey(customDimensionsString);
				LatestRequestUrl = url;
				
				// The coroutine runs later; its failures are only logged and never reach the
				// caller.
				DoWWWRequest(url);
			}
		}
		
		internal static void TrackTiming(string timingCategory, double timingTime, string timingName, string timingLabel, string customDimensionsString)
		{
			if(UseExperimentPropertyWhenAvailable() && SFLocalCache.Instance.PropertyForExperimentNamed(timingCategory).Length > 0)
			{
				TrackTiming(timingCategory, timingTime, timingName, timingLabel, customDimensionsString, SFLocalCache.Instance.PropertyForExperimentNamed(timingCategory));
			}
			else
			{
				TrackTiming(timingCategory, timingTime, timingName, timingLabel, customDimensionsString, DefaultPropertyId());
			}
		}
		
		internal static void TrackTiming(string timingCategory, double timingTime, string timingName, string timingLabel, string customDimensionsString, string property)
		{	
			// The timing value itself is not checked; only the category, name and label must be
			// non-empty.
			if(string.IsNullOrEmpty(timingCategory) || string.IsNullOrEmpty(timingName) || string.IsNullOrEmpty(timingLabel))
			{
				SFDebug.LogWarning("[SYDENOR] Warning, params to sent in timing are empty");
				return;
			}

			if(IsWebPlayer)
			{
				Application.ExternalCall("ga", "gardefen.set", "dimension2", customDimensionsString);
				// analytics.js takes timing fields in the order category, variable, value, label,
				// which is why timingName comes before timingTime here.
				Application.ExternalCall("ga", "gardefen.send", "timing", timingCategory, timingName, timingTime, timingLabel);
			}
			else
			{
				Dictionary<string,string> gaParams = GetGAParams(property);
				gaParams.Add("t","timing");
				gaParams.Add("utc", timingCategory);
				// Whole milliseconds in the invariant culture, as the Measurement Protocol takes them.
				gaParams.Add("utt", Math.Round(timingTime).ToString(CultureInfo.InvariantCulture));
				gaParams.Add("utl", timingLabel);
				// timingName goes to utv (variable) and timingLabel to utl. Math.Round above uses
				// banker's rounding, so 1234.6 becomes 1235 but 2.5 becomes 2.
				gaParams.Add("utv", timingName);
				
				var pairs = gaParams.Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value)).ToList();
				string url = GUA_URL + "?" + string.Join("&", pairs.ToArray());
				url += CalculateSplitKey(customDimensionsString);
				LatestRequestUrl = url;
				
				DoWWWRequest(url);
			}
		}
		
		/// <summary>
		/// Builds the trailing pair; for example, "a:b" yields "&amp;cd2=a:b". A null argument
		/// leaves nothing after "=", because appending a null string is a no-op.
		/// </summary>
		internal static string CalculateSplitKey(string fullDimensionsString)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("&");
			sb.Append(GUA_CD_ID);
			sb.Append("=");
			sb.Append(fullDimensionsString);
			return sb.ToString();
		}
		
		/// <summary>
		/// Returns a new dictionary on each call, so callers can add hit-specific keys; reading cid
		/// here may create and persist the client id.
		/// </summary>
		internal static Dictionary<string,string> GetGAParams(string property)
		{
			Dictionary<string,string> gaParams = new Dictionary<string,string>();
			gaParams.Add("v","1");
			gaParams.Add("tid", property);
			gaParams.Add("cid", cid);
			gaParams.Add("an",AppName);
			gaParams.Add("av",AppVersion);
			gaParams.Add("sr", ResolutionString);
			gaParams.Add("ul", LanguageISOString);
			return gaParams;
		}
		
		internal static void DoWWWRequest(string url)
		{
			BeginCoroutine(WWWRequest(url));
		}
		
		internal static IEnumerator WWWRequest(string url)
		{
			// Stop sending data in editor because of Unity bug
			if(IsWebPlayerEditor)
			{
				yield break;
			}
			
			// The operating system string fills two slots of the user agent, and the language slot
			// is the ISO code from Init.
			string userAgent = string.Format ("GoogleAnalytics/3.0 ({0}; U; {1}; {2}; {3})", SystemInfo.operatingSystem, SystemInfo.operatingSystem, LanguageISOString, SystemInfo.deviceModel);
			var headers = new Hashtable();
			headers.Add("User-Agent", userAgent);
			WWW request = null;
			try
			{
				// Only an ArgumentException whose message mentions the User-Agent overwrite stops
				// sending; any other is rethrown out of the coroutine.
				request = new WWW(url, null, headers);
			}
			catch(ArgumentException e)
			{
				// Stop sending data in editor because of Unity bug
				if(e.Message.Contains(GUA_EDITOR_WEBPLAYER_EXCEPTION))
				{
					SFDebug.LogAlways("[SFManager] Warning, gardefen library will not work correctly from Editor for web builds. Will stop sending AB data in editor now.");
					IsWebPlayerEditor = true;
					yield break;
				}
				else
				{
					throw e;	
				}
			}
				
			// Waits until the request finishes; errors other than the crossdomain one are only
			// logged, and a successful response is not inspected.
			yield return request;
			if(request.error != null)
			{
				// Stop sending data in editor because of Unity bug
				if(request.error.Contains(GUA_EDITOR_WEBPLAYER_ERROR))
				{
					SFDebug.LogAlways("[SFManager] Warning, gardefen library will not work correctly from Editor for web builds. Will stop sending AB data in editor now.");
					IsWebPlayerEditor = true;
					yield break;
				}
				
				SFDebug.LogWarning("[SFEvent] Error: "+request.error);
			}
		}
		
		/// <summary>
		/// Falls back to the raw name, so "ChineseSimplified" stays "ChineseSimplified" and ul is
		/// then not an ISO code.
		/// </summary>
		private static string LanguageToISO(string lang)
		{
			if(nameToIso.ContainsKey(lang))
			{
				return nameToIso[lang];
			}
			else
			{
				return lang;
			}
		}
	}
}
