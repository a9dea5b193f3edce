// Stand-in for Etcetera's EtceteraAndroid local notifications: scheduled ones are recorded and logged, none is shown (not Etcetera itself).
using System.Collections.Generic;
using UnityEngine;

public class EtceteraNotification {
	public int id;
	public long secondsFromNow;
	public string subtitle;
}

public static class EtceteraAndroid {
	/// <summary>
	/// The notifications scheduled and not cancelled, in the order they were scheduled.
	/// </summary>
	public static readonly List<EtceteraNotification> scheduledNotifications = new List<EtceteraNotification>();
	static int lastId;

	/// <summary>
	/// Answers the notification's id; ids increase from 1 over the run.
	/// </summary>
	public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, int requestCode) {
		EtceteraNotification n = new EtceteraNotification { id = ++lastId, secondsFromNow = secondsFromNow, subtitle = subtitle };
		scheduledNotifications.Add(n);
		Debug.Log("EtceteraAndroid: notification " + n.id + " in " + secondsFromNow + " s: " + title + " - " + subtitle);
		return n.id;
	}

	public static void cancelNotification(int id) {
		scheduledNotifications.RemoveAll(n => n.id == id);
		Debug.Log("EtceteraAndroid: notification " + id + " cancelled");
	}

	public static void cancelAllNotifications() {
		scheduledNotifications.Clear();
		Debug.Log("EtceteraAndroid: all notifications cancelled");
	}
}
