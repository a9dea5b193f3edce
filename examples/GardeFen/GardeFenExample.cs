/*
 * Main drives the GardeFen SDK through a fixed sequence. It sets the data folder and resets the
 * host, starts SFManager, then advances host frames until the init callback reports. Next it asks
 * for four experiments, reads their typed data, tracks goals and a timing, and sets custom
 * targeting before one request. Finally it pauses and resumes the host, looks up an experiment
 * again, and ends a variation.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityGardeFen;

// The GardeFen SDK used as a game would, with the host's part done through the engine stand-in.
// Usage: GardeFenExample [DATA_FOLDER] [APPLICATION_KEY]; the backend address is GARDEFEN_BACKEND_URL
// (http://127.0.0.1:5080/ when not set). A second run on the same data folder keeps its variations.
class GardeFenExample
{
	static void Main(string[] args)
	{
		// Without arguments the data folder is a fixed place under the temp path. Every run
		// without arguments therefore shares one folder.
		Host.DataPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "gardefen-example");
		string applicationKey = args.Length > 1 ? args[1] : "example-key";
		Host.Reset();
		Console.WriteLine("Data folder: " + Host.DataPath);

		bool ready = false;
		// The callback is assigned before Init so that the result is caught. On an error it still
		// sets ready, and the run continues.
		SFManager.Instance.initCallback = delegate(bool isError, Hashtable additionalData) {
			Console.WriteLine(isError ? "GardeFen: " + additionalData["errorMessage"] + "; answering from the stored manifest" : "GardeFen: experiments fetched from the backend");
			ready = true;
		};
		// The options pass the debug flag, a user language and a sample rate. "fr" is the language
		// that the welcome_text label below refers to.
		SFManager.Init("gardefen-example", applicationKey, new Hashtable { { "isDebug", false }, { "userLanguage", "fr" }, { "sampleRate", 0.99f } });
		// The fetch completes only across frames, so this loop advances host frames until the
		// callback sets ready. If the callback never runs, the loop never ends.
		while (!ready) {
			Host.Frame();
		}

		// initExperiment can return null, and Show prints "no variation" for it. Each block that
		// reads data is guarded by a null check.
		SFVariation offer = SFManager.Instance.initExperiment("store_offer");
		Show("store_offer", offer);
		if (offer != null) {
			Console.WriteLine("  title (text): " + offer.VariationData("title").DataToString());
			Console.WriteLine("  price (number): " + offer.VariationData("price").DataToFloat(0f));
			Console.WriteLine("  badge (flag): " + offer.VariationData("badge").DataToBool());
			Console.WriteLine("  colour: " + offer.VariationData("colour").DataToColor32());
			offer.trackGoal("store_opened");
			offer.trackQuantifiedGoal("coins_bought", 500);
			// One second of host time passes between the two goals and trackTime.
			Host.Run(1);
			offer.trackTime("time_in_store");
			Console.WriteLine("  tracked goals store_opened, coins_bought x500 and timing time_in_store");
		}

		// The targeting value is set before the hard_mode request, as the label "(level 12)"
		// printed for it shows.
		SFManager.Instance.setCustomTargeting("level", 12);
		SFVariation hardMode = SFManager.Instance.initExperiment("hard_mode");
		Show("hard_mode (level 12)", hardMode);
		if (hardMode != null) {
			Console.WriteLine("  moves (number): " + hardMode.VariationData("moves").DataToFloat(0f));
		}

		SFVariation welcome = SFManager.Instance.initExperiment("welcome_text");
		Show("welcome_text (fr)", welcome);
		if (welcome != null) {
			Console.WriteLine("  greeting (text): " + welcome.VariationData("greeting").DataToString());
		}

		SFVariation theme = SFManager.Instance.initExperiment("board_theme");
		Show("board_theme", theme);
		if (theme != null) {
			Console.WriteLine("  background (colour): " + theme.VariationData("background").DataToColor32());
		}

		Console.WriteLine("App paused and resumed");
		Host.Pause(true);
		Host.Run(1);
		Host.Pause(false);
		// getExperiment is called after the resume, on the experiment started earlier.
		Show("getExperiment(store_offer)", SFManager.Instance.getExperiment("store_offer"));
		if (offer != null) {
			offer.endVariation();
			Console.WriteLine("  store_offer ended");
		}
		// Host time keeps running for one second after endVariation, before Main returns.
		Host.Run(1);
	}

	static void Show(string what, SFVariation variation)
	{
		// Prints the variation's name, or "no variation" for null.
		Console.WriteLine(what + ": " + (variation == null ? "no variation" : "variation " + variation.name));
	}
}
