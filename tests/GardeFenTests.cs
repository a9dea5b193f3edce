/*
 * Drives the experiments SDK through its manager against a local backend. It checks init,
 * variation choice and persistence, targeting scripts, variation data and the tracking URLs the
 * SDK builds. The class fixture starts one backend for all these tests and sets the environment
 * variable that holds its address; WithSilentBackend swaps in a listener that never answers, then
 * puts the address back. Start imitates a new process: it resets the host, clears the SDK's
 * statics by reflection, installs a counting init callback, calls Init and pumps frames until the
 * callback runs. Reusing a folder across Start calls is how stored manifests and kept choices are
 * checked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityGardeFen;
using Xunit;

// Starts the backend stand-in on a free loopback port, serving tests/GardeFenExperiments.json, and
// points the SDK's backend setting at it.
public class GardeFenBackendFixture : IDisposable
{
	public readonly string Url;
	readonly GardeFenBackend backend;

	public GardeFenBackendFixture()
	{
		int port = GardeFenTests.FreePort();
		backend = new GardeFenBackend(port, Path.Combine(Scenes.RepoRoot, "tests", "GardeFenExperiments.json"));
		backend.Start();
		Url = "http://127.0.0.1:" + port + "/";
		Environment.SetEnvironmentVariable("GARDEFEN_BACKEND_URL", Url);
	}

	public void Dispose()
	{
		backend.Stop();
		// Clearing the variable stops later test classes from reaching a stopped server.
		Environment.SetEnvironmentVariable("GARDEFEN_BACKEND_URL", null);
	}
}

public class GardeFenTests : TempFolders, IClassFixture<GardeFenBackendFixture>
{
	const string APP = "gardefen-tests";
	const string KEY = "tests-key";
	static readonly Assembly sdk = typeof(SFManager).Assembly;
	readonly GardeFenBackendFixture fixture;
	int callbacks;
	bool failed;
	string errorMessage;

	public GardeFenTests(GardeFenBackendFixture fixture)
	{
		this.fixture = fixture;
	}

	public static int FreePort()
	{
		// Port 0 lets the system pick a free port. The listener stops at once so the caller can
		// bind that port, which holds only as long as nothing else takes it meanwhile.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	// A fresh start of the app on the data folder (a new one when null): the engine and the SDK's
	// in-memory caches and the events' app name start empty, as in a new process; returns once
	// initCallback has run, or at once, before any answer, when not answered.
	SFManager Start(string folder = null, string key = KEY, Hashtable options = null, Action<SFManager> beforeInit = null, bool answered = true)
	{
		Host.DataPath = folder ?? NewFolder();
		Host.Reset();
		// The SDK keeps variations, script results and the app name in statics. Without clearing
		// them, state from an earlier Start would carry into this one instead of being reloaded
		// from the folder.
		sdk.GetType("UnityGardeFen.SFLocalCache").GetField("_localVariations", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		foreach (FieldInfo field in sdk.GetType("UnityGardeFen.SFJsMachine").GetFields(BindingFlags.NonPublic | BindingFlags.Static)) {
			IDictionary cache = field.GetValue(null) as IDictionary;
			if (cache != null) {
				cache.Clear();
			}
		}
		sdk.GetType("UnityGardeFen.SFEvent").GetField("AppName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		callbacks = 0;
		SFManager manager = SFManager.Instance;
		// Counts calls and keeps the last outcome, which the tests read after Start returns.
		manager.initCallback = (isError, data) => { callbacks++; failed = isError; errorMessage = data["errorMessage"] as string; };
		// Runs before Init, so targeting or PlayerPrefs set here are seen by the first evaluation.
		if (beforeInit != null) {
			beforeInit(manager);
		}
		SFManager.Init(APP, key, options ?? new Hashtable());
		// Up to 300 frames waiting for the answer. When answered is false no frame runs, and the
		// count must stay 0.
		for (int i = 0; answered && i < 300 && callbacks == 0; i++) {
			Host.Frame();
		}
		Assert.Equal(answered ? 1 : 0, callbacks);
		return manager;
	}

	/// <summary>
	/// The URL of the latest tracking request the SDK built; tests read it and, where needed, reset
	/// it.
	/// </summary>
	static FieldInfo LatestUrlField { get { return sdk.GetType("UnityGardeFen.SFEvent").GetField("LatestRequestUrl", BindingFlags.NonPublic | BindingFlags.Static); } }
	static string LatestUrl { get { return (string)LatestUrlField.GetValue(null); } }

	[Fact]
	public void InitFetchesFromTheBackend_AndWithoutItAnswersFromTheStoredManifest()
	{
		string folder = NewFolder();
		Start(folder);
		// Another second of frames must not fire the callback a second time.
		Host.Run(1);
		Assert.False(failed);
		Assert.Equal(1, callbacks);

		// Same folder with a bad key: init fails with the backend's error, yet "data" is still
		// served from the manifest the first run stored.
		SFManager manager = Start(folder, "wrong-key");
		Assert.True(failed);
		Assert.Contains("wrong application id or key", errorMessage);
		Assert.Equal(SFManager.STATE.ERROR, manager.currentState);
		Assert.Equal("only", manager.initExperiment("data").name);

		// A fresh folder has no stored manifest, so the failed init has nothing to serve.
		Assert.Null(Start(null, "wrong-key").initExperiment("data"));
	}

	// Runs with the backend setting pointed at a listener that takes the connection and never answers.
	void WithSilentBackend(Action run)
	{
		// The listener queues the connection but never reads or answers, so the request waits
		// until the SDK gives up.
		TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		Environment.SetEnvironmentVariable("GARDEFEN_BACKEND_URL", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
		try {
			run();
		} finally {
			Environment.SetEnvironmentVariable("GARDEFEN_BACKEND_URL", fixture.Url);
			silent.Stop();
		}
	}

	[Fact]
	public void BackendThatDoesNotAnswerInTime_EndsInAnError()
	{
		WithSilentBackend(() => {
			// A backendTimeout of 1 bounds the wait on the silent listener.
			Start(null, KEY, new Hashtable { { "backendTimeout", 1 } });
			Assert.True(failed);
			Assert.Contains("timeout", errorMessage);
		});
	}

	[Fact]
	public void StoredManifest_ServesExperimentsBeforeTheBackendAnswers()
	{
		string folder = NewFolder();
		string first = Start(folder).initExperiment("keep").name;
		WithSilentBackend(() => {
			// Start returns before any reply. The variation, and even the app name in the event
			// URL (which Start cleared in memory), come from the stored manifest.
			Assert.Equal(first, Start(folder, KEY, null, null, false).initExperiment("keep").name);
			Assert.Contains("&an=GardeFen%20Tests&", LatestUrl);
		});
	}

	[Fact]
	public void ChosenVariationIsKeptAcrossRuns_OnlineAndOffline()
	{
		string folder = NewFolder();
		string first = Start(folder).initExperiment("keep").name;
		for (int run = 0; run < 6; run++) {
			// Even runs fail with the wrong key and odd runs succeed; all six must return the
			// first run's choice.
			Assert.Equal(first, Start(folder, run % 2 == 0 ? "wrong-key" : KEY).initExperiment("keep").name);
		}
	}

	[Fact]
	public void KeptVariation_KeepsItsKeys_AndIsDroppedWhenItsScriptFails()
	{
		string folder = NewFolder();
		for (int run = 0; run < 2; run++) {
			SFManager manager = Start(folder);
			manager.setCustomTargeting("ksGroup", "a");
			Assert.Equal("a", manager.initExperiment("kept_scripts").name);
			// The start event carries the split key "kept" on both runs, so the kept variation
			// keeps its keys.
			Assert.EndsWith("&el=__start&ev=1&cd3=__sf_noOverflow&cd2=kept", LatestUrl);
		}
		SFManager moved = Start(folder);
		// With the targeting changed, the kept "a" is not returned again and "b" is chosen
		// instead.
		moved.setCustomTargeting("ksGroup", "b");
		Assert.Equal("b", moved.initExperiment("kept_scripts").name);
	}

	[Fact]
	public void VariationData_ReadsAsTextNumberFlagAndColour()
	{
		SFVariation variation = Start().initExperiment("data");
		Assert.Equal("Hello", variation.VariationData("text").DataToString());
		Assert.Equal(2.5f, variation.VariationData("number").DataToFloat(0f));
		// For "wrong", the given fallback 7 comes back.
		Assert.Equal(7f, variation.VariationData("wrong").DataToFloat(7f));
		Assert.True(variation.VariationData("flag").DataToBool());
		Assert.Equal(new Color32(255, 128, 0, 255), variation.VariationData("colour").DataToColor32());
	}

	[Fact]
	public void GoalsAndTimings_BuildMeasurementProtocolUrls_UntilTheVariationEnds()
	{
		SFManager manager = Start();
		SFVariation variation = manager.initExperiment("tracking");
		// getExperiment returns the same object that initExperiment made.
		Assert.Same(variation, manager.getExperiment("tracking"));
		Assert.Contains("&t=event&ec=tracking&ea=variant&el=__start&ev=1&", LatestUrl);

		variation.trackQuantifiedGoal("coins", 3);
		Assert.StartsWith("http://www.google-analytics.com/collect?v=1&tid=UA-00000000-1&cid=", LatestUrl);
		Assert.Contains("&an=GardeFen%20Tests&av=0.5.1&sr=720x1280&ul=", LatestUrl);
		// With no overflow and no split key, the custom dimensions carry the __sf_noOverflow and
		// __sf_noSplitKey markers.
		Assert.EndsWith("&t=event&ec=tracking&ea=variant&el=coins&ev=3&cd3=__sf_noOverflow&cd2=__sf_noSplitKey", LatestUrl);

		// 1499.6 is rounded to 1500 in utt. The experiment is the category, the variation the
		// label and "level" the variable.
		variation.trackTime("level", 1499.6);
		Assert.EndsWith("&t=timing&utc=tracking&utt=1500&utl=variant&utv=level&cd2=__sf_noSplitKey", LatestUrl);

		variation.endVariation();
		string end = LatestUrl;
		Assert.Contains("&el=__end&", end);
		// After endVariation, goals and timings send nothing, so the latest URL is still the end
		// event's.
		variation.trackGoal("late");
		variation.trackTime("late", 10);
		Assert.Equal(end, LatestUrl);
	}

	[Fact]
	public void CustomTargetingAndSessionCount_AcrossPauseResumeAndRestart()
	{
		string folder = NewFolder();
		SFManager manager = Start(folder);
		manager.setCustomTargeting("sGroup", "beta");
		// The custom targeting set before the pause still counts after the resume.
		Host.Pause(true);
		Host.Pause(false);
		Assert.Equal("yes", manager.initExperiment("session_resumed").name);

		// A fresh Start on the same folder is recognised as a restart.
		Assert.Equal("yes", Start(folder).initExperiment("session_restart").name);
	}

	[Fact]
	public void TimeInApp_AddsUpTheForegroundStretches()
	{
		string folder = NewFolder();
		Start(folder);
		for (int stretch = 0; stretch < 2; stretch++) {
			// Two foreground stretches of about 0.6 seconds, each closed by a pause, add up to
			// about 1.2 seconds. The next start reads that total from the folder.
			Thread.Sleep(600);
			Host.Pause(true);
			Host.Pause(false);
		}
		Assert.Equal("long", Start(folder).initExperiment("time_in_app").name);
	}

	[Fact]
	public void IOSMessages_SetScriptResultsAndSplitKeys()
	{
		const string validation = "eval(\"(this.iosLevel > '100')\")";
		const string keys = "[{\"native\":\"this.iosLevel > '100'\"}].filter(function(e){return e})";
		SFManager manager = Start();
		// Evaluated here, 1 > '100' would be false. It is the iOS result "true" below that lets
		// the experiment pass.
		manager.setCustomTargeting("iosLevel", 1);
		// Each message is split at its first colon into a result and the script it answers. The
		// second message gives the key script the keys "from ios","b". The third has no colon, and
		// the checks below show it changed neither result.
		manager.MessageFromIOS("true:" + validation);
		manager.MessageFromIOS("\"from ios\",\"b\":" + keys);
		manager.MessageFromIOS("no separator");

		SFVariation variation = manager.initExperiment("ios");
		Assert.Equal("yes", variation.name);
		variation.trackGoal("goal");
		Assert.EndsWith("&cd2=from%20ios,b", LatestUrl);
	}

	[Fact]
	public void WeightedChoice_FollowsTheFrequencies()
	{
		Dictionary<string, int> counts = new Dictionary<string, int> { { "light", 0 }, { "heavy", 0 }, { "none", 0 } };
		for (int user = 0; user < 40; user++) {
			// Each Start uses a new folder, so the 40 choices are separate draws.
			counts[Start().initExperiment("weights").name]++;
		}
		Assert.Equal(0, counts["none"]);
		// "none" is never drawn, and "light" takes between 1 and 19 of the 40, fewer than half.
		Assert.InRange(counts["light"], 1, 19);
	}

	[Fact]
	public void Winner_IsGivenToItsSegmentAndNotTracked()
	{
		// The segment targeting is set before Init, so it applies from the first evaluation.
		SFManager manager = Start(null, KEY, null, m => m.setCustomTargeting("wsGroup", "free"));
		SFVariation winner = manager.initExperiment("winner");
		Assert.Equal("champion", winner.name);
		// Clearing the URL first shows that the goal below builds no request: a winner isn't
		// tracked.
		LatestUrlField.SetValue(null, null);
		winner.trackGoal("goal");
		Assert.Null(LatestUrl);

		Assert.Equal("normal", manager.initExperiment("winner_segment").name);
	}

	[Fact]
	public void UnsampledUser_GetsOnlyWinners_AndStaysUnsampled()
	{
		string folder = NewFolder();
		// A sample rate this small leaves the user out of the sample.
		SFManager manager = Start(folder, KEY, new Hashtable { { "sampleRate", 0.000001f } });
		// An unsampled user gets no variation and none is registered, yet a winner is still
		// served.
		Assert.Null(manager.initExperiment("weights"));
		Assert.Null(manager.getExperiment("weights"));
		Assert.Equal("champion", manager.initExperiment("winner").name);

		// The decision is kept in the folder, so the next start without the option stays
		// unsampled.
		Assert.Null(Start(folder).initExperiment("weights"));
	}

	[Fact]
	public void DeletedVariation_IsNeverChosen()
	{
		Assert.Equal("kept", Start().initExperiment("deleted").name);
	}

	// A phone's screen, numbers that could read as dates, and two experiments with one script, one
	// of them started in 2024.
	[Fact]
	public void TargetingScripts_CompareNumbersStringsFlagsAndDates()
	{
		// Only since_a has a stored start time, so the same script gives "old" for it and "new"
		// for since_b.
		SFManager manager = Start(null, KEY, null, m => PlayerPrefs.SetString("__sf_cvt_experiments_start_times", "{\"since_a\":\"2024-06-01\"}"));
		manager.setCustomTargeting("tLevel", 12);
		manager.setCustomTargeting("tName", "bob");
		manager.setCustomTargeting("tVip", true);
		manager.setCustomTargeting("tJoined", "2020-01-01");
		Assert.Equal("pass", manager.initExperiment("targeting").name);
		Assert.Equal("old", manager.initExperiment("since_a").name);
		Assert.Equal("new", manager.initExperiment("since_b").name);
	}

	[Fact]
	public void KeyScripts_SendTheMatchingKeysEscaped()
	{
		SFManager manager = Start();
		manager.setCustomTargeting("kLevel", 12);
		manager.initExperiment("keys").trackGoal("goal");
		// kLevel 12 matches two keys. They are joined by a comma, with the space escaped as %20.
		Assert.EndsWith("&cd2=high,every%20one", LatestUrl);
	}

	[Fact]
	public void LocalisedData_TakesTheUserLanguage()
	{
		// title takes its French entry, while subtitle comes back as its plain value.
		SFVariation variation = Start(null, KEY, new Hashtable { { "userLanguage", "fr" } }).initExperiment("localised");
		Assert.Equal("Bonjour", variation.VariationData("title").DataToString());
		Assert.Equal("Plain sub", variation.VariationData("subtitle").DataToString());
	}
}
