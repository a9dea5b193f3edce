/*
 * Runs the client side of an experiment plugin as one persistent Unity object: Init applies
 * options, samples the user once, fills the experiment cache from stored variations, starts event
 * tracking and asks SFBackendConnector for fresh variations. The backend answer rebuilds the cache
 * and, on iPhone, waits for a native plugin to check each variation's scripts before the state
 * reaches INIT and initCallback fires. Game code then calls initExperiment to draw or reload a
 * variation per experiment, while getExperiment returns the one already running. Chosen
 * variations, mocks and the sampling verdict are persisted through SFLocalCache so a user keeps
 * the same cohort across sessions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityGardeFen
{
    public class SFManager : MonoBehaviour
    {
        public const string VERSION = "0.5.1";
        /// <summary>
        /// Normal progression is DEFAULT, then INIT_BACKEND while waiting for the backend, then
        /// INIT_JS while scripts are checked, then INIT; ERROR is set when the backend reports a
        /// failure. Init only proceeds from DEFAULT.
        /// </summary>
        public enum STATE
        {
            ERROR = -1,
            DEFAULT,
            INIT_BACKEND,
            INIT_JS,
            INIT
        }
        /// <summary>
        /// On failure isError is true and the table carries "errorMessage" from the backend; on
        /// success the table is empty.
        /// </summary>
        public delegate void InitCompleted(bool isError, Hashtable additionalData);

        #region Initialisation and loading of data

        private static SFManager _instance;
        private static GameObject go;
        private SFManager() {}

        /// <summary>
        /// Called once per init outcome, from backendConnectionInitalised on error or from
        /// FinishInit on success, so it must be assigned before the backend answers.
        /// </summary>
        public InitCompleted initCallback;
        /// <summary>
        /// One shared generator drives user sampling, the property choice and the weighted
        /// variation draw.
        /// </summary>
        private static readonly System.Random random = new System.Random();

        public STATE currentState{ get; private set; }

        private string userLanguage;

        private int backendTimeout = 10;
        private bool isTransientVariations = false;
        private bool isPersistentDefaultCohorts = false; // set to false to prevent any issue with old clients
        private bool isBackendStaging = false;
        /// <summary>
        /// Starts at 1, so with no option every user is sampled, because NextDouble is always below
        /// 1.
        /// </summary>
        private float _sampleRate = 1f;
        /// <summary>
        /// Accepts only values strictly between 0 and 1: 0.25 is stored, while 0 or 1 are logged
        /// and ignored, leaving the previous rate.
        /// </summary>
        private float sampleRate
        {
            get
            {
                return _sampleRate;
            }
            set
            {
                if(value >= 1f || value <= 0f)
                {
                    SFDebug.LogAlways("[SFManager] Warning, sample rate has to be  0 < sampleRate < 1");
                    return;
                }
                _sampleRate = value;
            }
        }
        private bool _isDebugMode = false;
        /// <summary>
        /// Setting it also switches SFDebug logging, so debug mode and log output change together.
        /// </summary>
        private bool isDebugMode
        {
            get
            {
                return _isDebugMode;
            }
            set
            {
                _isDebugMode = value;
                SFDebug.isLogEnabled = _isDebugMode;
            }
        }
        private bool isAsync = true;

        /// <summary>
        /// Experiment name to all its variations; rebuilt from scratch by each setExperimentsCache
        /// call.
        /// </summary>
        private Dictionary<string, List<SFVariation>> experiments = new Dictionary<string, List<SFVariation>>();
        /// <summary>
        /// Variations already started by initExperiment, so a second call restarts the same object
        /// instead of drawing again.
        /// </summary>
        private Dictionary<string, SFVariation> runningVariations = new Dictionary<string, SFVariation>();
        /// <summary>
        /// Winners are never removed, so a winner found in the stored manifest stays in force even
        /// if a later backend list has none.
        /// </summary>
        private Dictionary<string, SFVariation> winnerVariations = new Dictionary<string, SFVariation>();


        /// <summary>
        /// Lazily creates a GameObject carrying this component and keeps it across scene loads; the
        /// first access also resets the state to DEFAULT and publishes the plugin version to events
        /// and the local cache.
        /// </summary>
        public static SFManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    go = new GameObject();
                    go.name = "GardeFen";
                    _instance = go.AddComponent<SFManager>();
                    DontDestroyOnLoad(go);
                    _instance.currentState = STATE.DEFAULT;
                    SFEvent.AppVersion = VERSION;
                    SFEvent.IsWebPlayer = Application.isWebPlayer;
                    SFLocalCache.Instance.SetAppVesion(SFEvent.AppVersion);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Same as the three-argument Init with an empty options table, so every setting keeps its
        /// default.
        /// </summary>
        public static void Init(string applicationId, string applicationKey)
        {
            Init(applicationId, applicationKey, new Hashtable());
        }

        /// <summary>
        /// Receives the native plugin's answer as "result:scriptName", split only at the first
        /// colon so the script name may itself hold colons. "true" or "false" is a validation
        /// verdict; anything else is a comma list of quoted keys, e.g. "\"a\",\"b\":s1" gives keys
        /// a and b for script s1.
        /// </summary>
        public void MessageFromIOS(string message) {
            string[] split = message.Split(new char[]{':'}, 2);
            if (split.Length != 2) {
                SFDebug.LogWarning ("[Gardefen] Wrong iOS response " + message);
                return;
            }
            string key = split[0];
            string scriptName = split[1];
            if (key == "true" || key == "false") {
                SFJsMachine.SetValidationResult (scriptName, key == "true");
            } else {
                string[] list = key.Split (new char[]{ ',' });
                List<string> finalList = new List<string> (list.Length);
                for (int i = 0; i < list.Length; i++) {
                    finalList.Add (list [i].Trim (new char[]{ '"' }));
                }
                SFJsMachine.SetKeyScriptResult (scriptName, finalList);
            }
        }

        public void MessageFromIOSUnrelated(string message) {
        }
        
        /// <summary>
        /// Options are applied before the state check, so a repeated Init still changes settings
        /// even though it then stops with a warning.
        /// </summary>
        public static void Init(string applicationId, string applicationKey, Hashtable options)
        {
            SFManager instance = Instance;
            instance.InitManagerFromOptions(options);
            if (instance.currentState != STATE.DEFAULT)
            {
                SFDebug.LogWarning("[SFManager Init] Warning, plugin inconsistent state! (" + instance.currentState + ")");
                return;
            }
            
            SFCVTVariables.Instance.InitVariables();
            // The user is sampled once per install, at the rate just set.
            if (!instance.IsTestedForSample())
            {
                instance.SetSampledUser(instance.SampleUser());
            }
            // Fills the cache from the list the connector returns for an empty table, so
            // initExperiment has data before the backend answers or if it fails.
            instance.loadStoredManifest();

            SFEvent.IsStaging = instance.isBackendStaging;
            // Events start with the stored username, so stored experiments work before the answer.
            SFEvent.Init(SFLocalCache.Instance.BackendUsername, instance.isDebugMode, instance.StartCoroutine);
            SFBackendConnector.Instance.isStaging = instance.isBackendStaging;
            // The callback is wired before the connector's Init so the backend answer can reach
            // this manager.
            SFBackendConnector.Instance.callback = instance.backendConnectionInitalised;
            SFBackendConnector.Instance.Init(applicationId, applicationKey, instance.backendTimeout);
            instance.currentState = STATE.INIT_BACKEND;
        }

        private void loadStoredManifest()
        {
            // Passing an empty table means no new variations are merged in.
            List<SFVariation> variations = SFBackendConnector.Instance.MergeAndSaveLatestVariations(new Hashtable());
            setExperimentsCache(variations);
        }
        /// <summary>
        /// Groups variations by experiment name. A winner whose validation script passes is also
        /// recorded in winnerVariations and saved; a second winner for the same experiment replaces
        /// the first after a warning.
        /// </summary>
        private void setExperimentsCache(List<SFVariation> newVariations)
        {
            experiments = new Dictionary<string, List<SFVariation>>();
            foreach (SFVariation variation in newVariations)
            {
                if (!experiments.ContainsKey(variation.experimentName))
                {
                    experiments.Add(variation.experimentName, new List<SFVariation>());
                }
                if (variation.isWinnerInSegment)
                {
                    if (winnerVariations.ContainsKey(variation.experimentName))
                    {
                        SFDebug.LogWarning("[SFManager] Warning, duplicated winners for " + variation.experimentName);
                    }
                    winnerVariations[variation.experimentName] = variation;
                    SaveVariation(variation);
                }
                List<SFVariation> currentVariations = experiments[variation.experimentName];
                currentVariations.Add(variation);
            }
        }

        /// <summary>
        /// Handles the backend answer. On success the cache is rebuilt from the results; on error
        /// the cache loaded from storage is kept, the callback gets the error message and the state
        /// becomes ERROR.
        /// </summary>
        private void backendConnectionInitalised(List<SFVariation> results, Hashtable additionalData)
        {

            // A missing "error" key counts as success; a present key must hold a bool or the cast
            // throws.
            bool error = additionalData.ContainsKey("error") && (bool)additionalData["error"] == true;
            if (!error)
            {
                setExperimentsCache(results);
            }
            SFDebug.LogWarning("[SFManager] Backend connection initialised, success? : " + !error);
            string userId = additionalData["userId"] as string;
            // Events are restarted here so they pick up the username the backend connection may
            // have stored.
            SFEvent.Init(SFLocalCache.Instance.BackendUsername, isDebugMode, this.StartCoroutine);

            if (error)
            {//if error
                if (initCallback != null)
                {
                    initCallback(true, new Hashtable{ { "errorMessage", additionalData["errorMessage"] } });
                }
                currentState = STATE.ERROR;
                return;
            }

            currentState = STATE.INIT_JS;
            // Only iPhone needs the native script check; other platforms finish at once.
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                StartCoroutine (InitializeJSMachine ());
            } else {
                FinishInit ();
            }
        }

        /// <summary>
        /// Sends each experiment's variations to the native plugin, then polls once per frame until
        /// it reports it is done; results arrive meanwhile through MessageFromIOS.
        /// </summary>
        IEnumerator InitializeJSMachine() {
            foreach (var kvp in experiments) {
                SFJsMachine.CallPluginForScriptsValidation (kvp.Value);
            }
            while(!SFJsMachine.IsPluginFinished) {
                yield return null;
            }
            FinishInit ();
        }

        /// <summary>
        /// Last step of a successful init: the state becomes INIT before the callback runs, so the
        /// callback sees a finished manager.
        /// </summary>
        void FinishInit() {
            currentState = STATE.INIT;
            if (initCallback != null)
            {
                initCallback(false, new Hashtable());
            }
        }

        /// <summary>
        /// Picks one property at random for an experiment and stores it, doing nothing for an empty
        /// list or when a property is already stored, so the choice is made only once per
        /// experiment. Items must be strings or the cast throws.
        /// </summary>
        public void ChooseGAPropertyForExperiment(string experimentName, ArrayList properties) {
            if(properties.Count == 0) {
                return;
            }

            if(SFLocalCache.Instance.PropertyForExperimentNamed(experimentName).Length > 0) {
                return;
            }
            SFDebug.LogWarning("Choosing a property for " + experimentName + " from ");
            foreach(var obj in properties) {
                SFDebug.LogWarning(obj);
            }
            int r = random.Next(properties.Count);
            string property = (string)properties[r];
            SFDebug.LogWarning("Chose " + property);
            SFLocalCache.Instance.SetPropertyForExperimentNamed(property, experimentName);
        }
        
        #endregion

        #region Development public interface

        /// <summary>
        /// Checks run in a fixed order: a winner is returned to everyone, then users tested and not
        /// sampled get null, then unknown experiments get null, then an already running variation
        /// is restarted, and only then a variation is loaded or drawn. In the error state with
        /// persistent cohorts, an unknown experiment leaves an offline mock in storage.
        /// </summary>
        public SFVariation initExperiment(string experimentName)
        {
            SFDebug.LogWarning("[SFManager] Retrieving variation for: " + experimentName);
            if (winnerVariations.ContainsKey(experimentName))
            { // winner
                return winnerVariations[experimentName];
            }
            else if (IsTestedForSample() && !IsSampledUser())
            { // tested but not sampled
                return null;
            }
            
            if (!experiments.ContainsKey(experimentName))
            { // no experiment
                SFDebug.LogWarning("[SFManager] No experiment data for: " + experimentName);
                if (currentState == STATE.ERROR)
                {
                    SFDebug.LogWarning("[SFManager] Backend Error");
                    if (isPersistentDefaultCohorts)//mock default variation for persistance
                    {
                        MockVariation(experimentName);
                    }
                }
                return null;
            }
            
            // Restarting resets the start time and sends another start event, which is why the
            // warning mentions timings.
            if (runningVariations.ContainsKey(experimentName))
            { // reinit
                SFDebug.LogWarning("[SFManager] ReInit variation, are you sure? It'll restart your timings");
                SFVariation v = runningVariations[experimentName];
                v.startVariation(userLanguage);
                return v;
            }
            
            // Returns the stored variation if one fits, otherwise a fresh weighted draw.
            SFVariation variation = selectVariation(experimentName);
            
            if (variation == null)
            { // no variation ???
                SFDebug.LogWarning("[SFManager] Warning, no variation found");
                return null;
            }
            else if (variation.isFailedCVT)
            { // mock variation, failed CVT validation
                SFDebug.LogWarning("[SFManager] Local variation is failed CVT mock");
                return null;
            }
            else if (variation.isOfflineVariation &&  isPersistentDefaultCohorts)
            { // mock variation, failed backend
                SFDebug.LogWarning("[SFManager] Local variation is offline mock");
                return null;
            }
            
            // variation ready to go
            variation.startVariation(userLanguage);
            
            // Recorded only after a successful start, so getExperiment sees only started
            // variations.
            runningVariations[experimentName] = variation;
            
            return variation;
        }

        /// <summary>
        /// A stored variation is reused unless it is missing, fails its validation script now, or
        /// is an offline mock while persistent cohorts are off. A fresh draw is saved at once; a
        /// null draw is not saved, as the failed-validation mock was already stored during the
        /// draw.
        /// </summary>
        private SFVariation selectVariation(string experimentName)
        {
            SFVariation lastStoredVariation = FindSavedVariation(experimentName);
            if(lastStoredVariation == null || (lastStoredVariation.isOfflineVariation && !isPersistentDefaultCohorts))
            {
                SFVariation freshVariation = SelectVariationForExperiment(experimentName);
                SaveVariation(freshVariation);
                return freshVariation;
            }

            return lastStoredVariation;
        }

        /// <summary>
        /// Read-only lookup that never draws or starts a variation. Unlike initExperiment it checks
        /// only the sampled flag, and it returns null for any experiment not yet started through
        /// initExperiment.
        /// </summary>
        public SFVariation getExperiment(string experimentName)
        {
            SFDebug.LogWarning("[SFManager] Retrieving variation for: " + experimentName);
            if (winnerVariations.ContainsKey(experimentName))
            { // winner
                return winnerVariations[experimentName];
            }
            else if (! IsSampledUser())
            { // not sampled
                return null;
            }

            if (! runningVariations.ContainsKey(experimentName))
            {
                SFDebug.LogWarning("[SFManager] Warning, no running variation for: " + experimentName);
                return null;
            }

            return runningVariations[experimentName];
        }

        /// <summary>
        /// The value is stored as its string form, so a null value throws.
        /// </summary>
        public void setCustomTargeting(string fieldName, System.Object value)
        {
            SFCVTVariables.Instance.SetCVTVariable(fieldName, value.ToString());
        }

        /// <summary>
        /// Unity calls this when the application pauses or resumes; both cases are forwarded to the
        /// targeting variables.
        /// </summary>
        void OnApplicationPause(bool pauseStatus) {
            if (pauseStatus)
            {
            	SFCVTVariables.Instance.PauseApp ();
            }
            else
            {
            	SFCVTVariables.Instance.UnpauseApp ();
            }
        }
       
        #endregion

        #region private

        /// <summary>
        /// Each option is applied only when its key is present with exactly the expected boxed
        /// type, so a wrong type is silently ignored; a null or empty table changes nothing.
        /// </summary>
        private void InitManagerFromOptions(Hashtable options)
        {
            if(options == null || options.Count == 0)
            {
                return;
            }

            if(options.ContainsKey("isTransientVariation") && (options["isTransientVariation"] is bool))
            {
                SFDebug.LogWarning("[SFManager][Deprecation warning] From 0.5.1, Debug mode automatically enables this option.");
                isTransientVariations = Convert.ToBoolean(options["isTransientVariation"]);
            }
            
            if(options.ContainsKey("userLanguage") && (options["userLanguage"] is string))
            {
                String language = options["userLanguage"] as string;
                userLanguage = string.IsNullOrEmpty(language) ? null : language;
            }
            
            // Checked after "isTransientVariation", so when both are given the debug flag decides
            // transient mode.
            if(options.ContainsKey("isDebug") && (options["isDebug"] is bool))
            {
                isDebugMode = Convert.ToBoolean(options["isDebug"]);
                isTransientVariations = isDebugMode;
            }
            
            if(options.ContainsKey("isAsync") && (options["isAsync"] is bool))
            {
                isAsync = Convert.ToBoolean(options["isAsync"]);
            }

            if(options.ContainsKey("isStaging") && (options["isStaging"] is bool))
            {
                isBackendStaging = Convert.ToBoolean(options["isStaging"]);
            }

            if(options.ContainsKey("skipCache") && (options["skipCache"] is bool))
            {
                SFBackendConnector.Instance.skipCache = Convert.ToBoolean(options["skipCache"]);
            }
            
            
            if(options.ContainsKey("isPersistentDefaultCohorts") && (options["isPersistentDefaultCohorts"] is bool))
            {
                isPersistentDefaultCohorts = Convert.ToBoolean(options["isPersistentDefaultCohorts"]);
            }
            
            // Must be a positive int; zero or negative values are logged and the default of 10 is
            // kept.
            if(options.ContainsKey("backendTimeout") && (options["backendTimeout"] is int))
            {
                int val = Convert.ToInt32(options["backendTimeout"]);
                if(val <= 0)
                {
                    SFDebug.LogAlways("[SFManager] Warning, timeout below 0");
                }
                else
                {
                    backendTimeout = val;
                }
            }
            
            // Must be boxed as float: a double such as 0.5 fails the type check and is ignored.
            if(options.ContainsKey("sampleRate") && (options["sampleRate"] is float))
            {
                sampleRate = (float)Convert.ToDouble(options["sampleRate"]);
            }

        }


        #endregion

        #region private sampling
        /// <summary>
        /// Transient mode reports the user as already tested, so Init never samples and no verdict
        /// is stored.
        /// </summary>
        private bool IsTestedForSample()
        {
            if(isTransientVariations)
            {
                return true;
            }

            return SFLocalCache.Instance.IsTestedForSample;
        }


        /// <summary>
        /// Transient mode makes every user count as sampled.
        /// </summary>
        private bool IsSampledUser()
        {
            if(isTransientVariations)
            { // always return true, because testing purposes
                return true;
            }

            return SFLocalCache.Instance.IsSampledUser;
        }


        /// <summary>
        /// For a rate of 0.3 about three users in ten get true, since NextDouble is uniform in [0,
        /// 1).
        /// </summary>
        private bool SampleUser()
        {
            return random.NextDouble() < _sampleRate;
        }


        private void SetSampledUser(bool isSampled)
        {
            SFLocalCache.Instance.SetSampledUser(isSampled);
        }
        #endregion


        #region private local storage
        /// <summary>
        /// A null variation, such as a draw where nothing passed validation, is skipped so nothing
        /// is written for it.
        /// </summary>
        private void SaveVariation(SFVariation variation)
        {
            if(variation == null)
            {
                return;
            }

            Hashtable variationHash = variation.ToHashtable();
            SFLocalCache.Instance.SetVariationData(variationHash, variation.experimentName);
        }

        /**
         *  Mock locally a blank variation with no data to reflect that the user has not been "sampled" yet
         */
        private void MockVariationForFailedValidation(string experimentName)
        {
            // Built as an offline mock, then given the failed-validation id so isFailedCVT is true
            // and isOfflineVariation is false.
            SFVariation mockVariation = SFVariation.OfflineVariationMock(experimentName);
            mockVariation.SetAsFailedValidation();
            SaveMockVariation(mockVariation);
        }

        /**
         *  Mock locally a blank variation with no data to reflect that the user has not been "sampled" yet
         */
        private void MockVariation(string experimentName)
        {
            SFVariation mockVariation = SFVariation.OfflineVariationMock(experimentName);
            SaveMockVariation(mockVariation);
        }
        /// <summary>
        /// Saving a mock also marks the user as sampled, so later calls reach the stored mock
        /// instead of being cut off by the sampling check.
        /// </summary>
        private void SaveMockVariation(SFVariation v)
        {
            SaveVariation(v);
            SetSampledUser(true);
        }
        #endregion


        #region private variation selection
        /// <summary>
        /// Rebuilds a variation from local storage, ignoring storage entirely in transient mode.
        /// Only name, id, data and the two scripts are restored, so frequency and the winner and
        /// deleted flags keep their defaults.
        /// </summary>
        private SFVariation FindSavedVariation(string experimentName)
        {
            if(isTransientVariations)
            {
                return null;
            }

            Hashtable variationHash = SFLocalCache.Instance.GetVariationDataForExperiment(experimentName);

            if (variationHash == null)
            {
                return null;
            }

            SFVariation foundVariation = new SFVariation();
            foundVariation.name = variationHash["name"] as string;
            foundVariation.objectId = variationHash["objectId"] as string;
            foundVariation.variationData = variationHash["data"] as Hashtable;
            foundVariation._validationScript = variationHash["validationScript"] as string;
            foundVariation._keyScript = variationHash["keyScript"] as string;
            foundVariation.experimentName = experimentName;
            // A stored variation whose validation script fails now returns null, which makes
            // selectVariation draw again.
            if (! foundVariation.isValidScript)
            {
                return null;
            }
            return foundVariation;
        }



        /// <summary>
        /// Draws one validated variation at random weighted by frequency. When none pass
        /// validation, a failed-validation mock is saved and null is returned. The caller must
        /// ensure the experiment is in the cache, or the lookup throws.
        /// </summary>
        private SFVariation SelectVariationForExperiment(string experimentName)
        {
            List<SFVariation> variations = ValidatedVariations(experiments[experimentName]);
            if(variations.Count == 0)
            {
                SFDebug.LogWarning("[SFManager] SelectVariationForExperiment, no variation passed validations, return mock default");
                MockVariationForFailedValidation(experimentName);
                
                return null;
            }
            float total = 0;
            foreach (SFVariation variation in variations)
            {
                total += variation.frequency;
            }
            
            // Example: frequencies 0.2, 0.3 and 0.5 give a total of 1.0; for r = 0.45 the running
            // sum is 0.2, then 0.5, which is the first to reach r, so the second variation is
            // chosen. If every frequency is 0, r is 0 and the first variation matches.
            double r = random.NextDouble() * total;
            
            total = 0;
            SFVariation matchedVariation = null;
            foreach (SFVariation variation in variations)
            {
                total += variation.frequency;
                if (total >= r)
                {
                    matchedVariation = variation;
                    break;
                }
            }

            
            SFDebug.LogWarning("[SFManager] SelectVariationForExperiment, r: " + r + ", variation: " + matchedVariation);
            // Only reached when a variation was drawn, so targeting starts only for real
            // selections.
            SFCVTVariables.Instance.StartExperiment(experimentName);
            
            return matchedVariation;
        }
        
        /// <summary>
        /// Keeps the input order and drops deleted variations and those whose validation script
        /// fails; each verdict is cached on the variation itself.
        /// </summary>
        private List<SFVariation> ValidatedVariations(List<SFVariation> allVariations)
        {
            List<SFVariation> validVariations = new List<SFVariation>();
            for(int i=0; i< allVariations.Count; i++)
            {
                SFVariation variation = allVariations[i];
                if (variation.isDeleted)
                { // deleted variation continue
                    continue;
                }
                if (! variation.isValidScript)
                { // cvt not matching
                    continue;
                }
                validVariations.Add(variation);
            }
            
            return validVariations;
        }


        #endregion
    }
}
