/*
 * Each event name is a dotted path of segments. Fixed names are constants, the Store names append
 * a product id, and the CurrentLevel names insert the player's current level when the property is
 * read. TrackEvent is the only method that consumes a name. It prints the name to the Unity
 * console and keeps no state between calls.
 */
using UnityEngine;

/// <summary>
/// Names of the analytics events. No analytics service is set up, so TrackEvent writes each event
/// to the log. The CurrentLevel names carry the level being played, e.g. "Board.Level3.Used.Banana".
/// </summary>
public static class PZEvent {
	/// <summary>
	/// The name is appended to the prefix as given. A null name prints the prefix alone, because
	/// string concatenation treats null as empty.
	/// </summary>
	public static void TrackEvent(string name) {
		Debug.Log("[PZEvent] " + name);
	}

	public static class Map {
		public const string UseEnergy = "Map.UseEnergy";
	}

	public static class Store {
		public const string IAPsRestored = "Store.IAPsRestored";

		/// <summary>
		/// The product id becomes the last segment. For example, IAPCompleted("coins100") gives
		/// "Store.IAPCompleted.coins100".
		/// </summary>
		public static string IAPCompleted(string productId) {
			return "Store.IAPCompleted." + productId;
		}

		public static string IAPFailed(string productId) {
			return "Store.IAPFailed." + productId;
		}

		public static string IAPCanceled(string productId) {
			return "Store.IAPCanceled." + productId;
		}
	}

	public static class Board {
		public const string PressedPowerUp = "Board.PressedPowerUp";

		/// <summary>
		/// These names carry no level, while the CurrentLevel ones below do, so one power-up use
		/// can be tracked both ways.
		/// </summary>
		public static class Used {
			public const string Banana = "Board.Used.Banana";
			public const string ExtraMoves = "Board.Used.ExtraMoves";
			public const string Blender = "Board.Used.Blender";
		}

		public static class Purchased {
			public const string Banana = "Board.Purchased.Banana";
			public const string ExtraMoves = "Board.Purchased.ExtraMoves";
			public const string Blender = "Board.Purchased.Blender";
			public const string RefillEnergy = "Board.Purchased.RefillEnergy";
			public const string BundleOffer = "Board.Purchased.BundleOffer";
			public const string PreGameOverMoves = "Board.Purchased.PreGameOverMoves";
		}

		public static class CurrentLevel {
			/// <summary>
			/// Prefix is rebuilt on every read and never cached. A name taken before currentLevel
			/// changes keeps the old level; with currentLevel 3 it is "Board.Level3". Reading it
			/// needs BFPlayer.Instance to exist.
			/// </summary>
			private static string Prefix {
				get {
					return "Board.Level" + BFPlayer.Instance.currentLevel;
				}
			}

			public static class Used {
				public static string Banana { get { return Prefix + ".Used.Banana"; } }
				public static string ExtraMoves { get { return Prefix + ".Used.ExtraMoves"; } }
				public static string Blender { get { return Prefix + ".Used.Blender"; } }
			}

			public static class Purchased {
				public static string Banana { get { return Prefix + ".Purchased.Banana"; } }
				public static string ExtraMoves { get { return Prefix + ".Purchased.ExtraMoves"; } }
				public static string Blender { get { return Prefix + ".Purchased.Blender"; } }
			}
		}
	}

	public static class Facebook {
		public const string SendEnergyRequest = "Facebook.SendEnergyRequest";
		public const string AcceptRequests = "Facebook.AcceptRequests";

		public static class EnergyRefill {
			public const string Login = "Facebook.EnergyRefill.Login";
		}
	}
}
