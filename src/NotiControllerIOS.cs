/*
 * Supplies the iOS notification calls that NotificationManager makes. Scheduled notifications are
 * grouped by a type string rather than a numeric id, and a type is cancelled as a whole.
 */
using UnityEngine;
using System;

public class NotiControllerIOS
{

    public NotiControllerIOS()
    {
    }

    public void NotifyMessageLocally(string message, DateTime newDate,string type,bool hasAction = false)
    {
    }

    public void RegisterLocalNotification()
    {

    }

    /// <summary>
    /// Values 1 to 5 each trigger one call. Level 1 first asks IsNotificationEnabled, which in this
    /// body returns false, so that branch does not schedule.
    /// </summary>
    public void Test(int levelId)
    {
        if (levelId == 1 && IsNotificationEnabled())
        {
            NotifyMessageLocally("hello word", DateTime.Now.AddSeconds(10),"asd");

        }
        if (levelId == 2)
        {
            NotifyMessageLocally("LLALA", DateTime.Now.AddSeconds(10),"lala");
        }
        if (levelId == 3)
        {
            RegisterLocalNotification();
        }
        if (levelId == 4)
        {
            CancelScheduledNotifications("asd");
        }
        if (levelId == 5)
        {
            CleanNotifications();
        }
    }
    

    /// <summary>
    /// Returns a fixed 0, whatever has been delivered.
    /// </summary>
    public int GetArrivedLocalNotifications()
    {
        int remindType = 0;
        return remindType;
    }

    /// <summary>
    /// Returns false whatever the system setting, so callers treat notifications as disabled.
    /// </summary>
    public bool IsNotificationEnabled()
    {
        bool result = false;
        return result;
    }

    public void CancelScheduledNotifications(string type)
    {
    }

    public void CleanNotifications()
    {
    }
   
}
