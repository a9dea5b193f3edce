// Stand-in for Unibill's billing API (Unibiller, UnibillState, PurchasableItem): catalogue from a data file, every purchase answered unpaid (not Unibill itself).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine;

[assembly: InternalsVisibleTo("Tests")]

public enum UnibillState { SUCCESS, CRITICAL_ERROR }

public class PurchasableItem {
	[JsonProperty("id")] public string Id;
	[JsonProperty("price")] public string localizedPriceString;

	public string LocalId {
		get { return Id; }
	}
}

/// <summary>
/// There is no store behind this: initiatePurchase always fails (unpaid) and restoreTransactions
/// restores nothing. Only a test, through the internal CompletePurchaseForTest, completes one.
/// </summary>
public static class Unibiller {
	/// <summary>
	/// The catalogue: a JSON array of {"id": product id, "price": localized price text}.
	/// </summary>
	public static string CatalogueFile;

	public static event Action<UnibillState> onBillerReady;
	public static event Action<PurchasableItem> onPurchaseComplete;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchasableItem> onPurchaseRefunded;
	public static event Action<bool> onTransactionsRestored;

	static readonly Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();

	static UnibillerReport report;

	/// <summary>
	/// True from the ready report until the app restarts (the host clears every object).
	/// </summary>
	public static bool Initialised { get { return report != null && report.done; } }
	public static PurchasableItem[] AllPurchasableItems { get; private set; }

	/// <summary>
	/// Reads the catalogue and reports ready on the next frame, as the store answers later; a missing
	/// or unreadable catalogue file reports a critical error.
	/// </summary>
	public static void Initialise() {
		UnibillState state = UnibillState.CRITICAL_ERROR;
		if (File.Exists(CatalogueFile)) {
			try {
				AllPurchasableItems = JsonConvert.DeserializeObject<PurchasableItem[]>(File.ReadAllText(CatalogueFile));
				state = UnibillState.SUCCESS;
			} catch (JsonException e) {
				Debug.Log("Unibill: unreadable catalogue " + CatalogueFile + ": " + e.Message);
			}
		}
		report = new GameObject("Unibiller").AddComponent<UnibillerReport>();
		UnityEngine.Object.DontDestroyOnLoad(report.gameObject);
		report.state = state;
	}

	internal static void Report(UnibillState state) {
		Debug.Log("Unibill: initialised (" + state + ")");
		if (onBillerReady != null) onBillerReady(state);
	}

	public static PurchasableItem GetPurchasableItemById(string id) {
		return AllPurchasableItems == null ? null : Array.Find(AllPurchasableItems, item => item.Id == id);
	}

	public static int GetPurchaseCount(PurchasableItem item) {
		int count;
		purchaseCounts.TryGetValue(item.Id, out count);
		return count;
	}

	public static void initiatePurchase(string id) {
		if (GetPurchasableItemById(id) == null) {
			Debug.Log("Unibill: purchase of " + id + " ignored, not in the catalogue");
			return;
		}
		Debug.Log("Unibill: purchase of " + id + " unpaid, failed");
		if (onPurchaseFailed != null) onPurchaseFailed(GetPurchasableItemById(id));
	}

	public static void restoreTransactions() {
		Debug.Log("Unibill: nothing to restore");
		if (onTransactionsRestored != null) onTransactionsRestored(false);
	}

	/// <summary>
	/// For tests only (visible to the Tests assembly, never called by the game): completes a
	/// purchase of the catalogue item as if it had been paid.
	/// </summary>
	internal static void CompletePurchaseForTest(string id) {
		PurchasableItem item = GetPurchasableItemById(id);
		purchaseCounts[id] = GetPurchaseCount(item) + 1;
		Debug.Log("Unibill: purchase of " + id + " completed by a test");
		if (onPurchaseComplete != null) onPurchaseComplete(item);
	}
}

/// <summary>
/// A hidden object kept across scene loads that raises Unibiller's ready report on the frame after
/// Initialise.
/// </summary>
public class UnibillerReport : MonoBehaviour {
	internal UnibillState state;
	internal bool done;

	void Update() {
		if (done) return;
		done = true;
		Unibiller.Report(state);
	}
}
