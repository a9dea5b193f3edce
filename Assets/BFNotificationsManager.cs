/*
 * Reschedules Android local notifications each time the app is paused and passes resume events to
 * BFFacebook. On pause it cancels the notifications whose ids were stored in PlayerPrefs. Then, if
 * notifications are enabled, it schedules a full-energy reminder and a come-back reminder and
 * stores their new ids.
 */
using UnityEngine;

public class BFNotificationsManager : MonoBehaviour
{
  //CONFIG
 
  private const string NOTIFICATION_OFF = "NOTIFICATION_OFF";
  
  private void OnApplicationPause(bool paused) {
    if (!paused) {
      BFFacebook.SharedInstance.OnResume();
    }
    
    if (paused) {
      //Cancel pending local notifications
      int notifId1 = PlayerPrefs.GetInt("Notif_1");
      int notifId2 = PlayerPrefs.GetInt("Notif_2");
      if (notifId1 > 0) {
        EtceteraAndroid.cancelNotification(notifId1);
        PlayerPrefs.SetInt("Notif_1", 0);
        PlayerPrefs.Save();
      }
      
      if (notifId2 > 0) {
        EtceteraAndroid.cancelNotification(notifId2);
        PlayerPrefs.SetInt("Notif_2", 0);
        PlayerPrefs.Save();
      }
      
      EtceteraAndroid.cancelAllNotifications();
      //Schedule new notifications
      if (isNotificationEnabled())
      {
        int secondsToEnergyFull = BFPlayer.Instance.secondsUntilEnergyIsFull();
        if (secondsToEnergyFull > 0) {
          notifId1 = EtceteraAndroid.scheduleNotification(secondsToEnergyFull, "Puzzle Pop", Language.Get("NotifFullEnergy"), "", "", -1);
          
          PlayerPrefs.SetInt("Notif_1", notifId1);
          PlayerPrefs.Save();
        }
        
        // 432000 seconds is five days.
        notifId2 = EtceteraAndroid.scheduleNotification(432000, "Puzzle Pop", Language.Get("NotifComeBack"), "", "", -1);
        PlayerPrefs.SetInt("Notif_2", notifId2);
        PlayerPrefs.Save();
      }
    }
  }
  
  public static bool isNotificationEnabled() {
    // The key stores 1 when notifications are off, so an unset key reads 0 and counts as enabled.
    return PlayerPrefs.GetInt(NOTIFICATION_OFF) == 0;
  }
  
  public static void setNotificationEnabled(bool enabled) {
    PlayerPrefs.SetInt(NOTIFICATION_OFF, enabled ? 0 : 1);
    PlayerPrefs.Save();
  }
}
