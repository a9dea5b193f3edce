// Stand-in for the UnbiasedTime plugin: answers the device clock, which runs on from the run's start with the host's time (not the plugin itself).
using System;
using UnityEngine;

public class UnbiasedTime {
	static UnbiasedTime instance;

	public static UnbiasedTime Instance {
		get {
			if (instance == null) instance = new UnbiasedTime();
			return instance;
		}
	}

	public DateTime Now() {
		return Host.StartClock.AddSeconds(Time.realtimeSinceStartup);
	}
}
