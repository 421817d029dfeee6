/*
 * Schedules local reminders through per-platform controllers. One is a life-full reminder timed
 * from energy status, and the other is a series of daily-login reminders. It also sends a notify
 * token to the game server once per focus session when the map is entered. Each scheduling path
 * cancels its previous notifications of that type first. On Android each type maps to numeric ids:
 * 10 for life, and 100 plus the day offset for login. The Android controller is created in Awake,
 * so scheduling calls made before Awake have no Android effect.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuabeRex.Utils;
public class NotificationManager : QuabeRex.Singleton<NotificationManager> {
    /// <summary>
    /// Set once the token is sent, so repeated OnEnterMap events do not resend it. Cleared when
    /// focus returns.
    /// </summary>
    private bool _isAddNotifyToken = false;

    private NotiControllerIOS _iosNotifier = null;
    private NotiControllerAndroid _androidNotifier = null;

    public const string LIFE_FULL_NOTI_KEY = "fullLife";
    public const string LOGIN_REMINDER_NOTI_KEY = "dailyReward";

    public const int LIFE_FULL_NOTI_ID = 10;
    public const int LOGIN_REMINDER_NOTI_ID = 100;

    /// <summary>
    /// Maps a day offset from the send base time to a language key. The keys are 1, 2, 4, 6, 7, 14,
    /// 21, 28, 35, 42, 49 and 56, giving Android ids 101 to 156.
    /// </summary>
    Dictionary<int, string> loginRemindNotification = new Dictionary<int, string>();

    bool isShown = false;
    bool _isRemoteNotificationChecked = false;

    protected NotificationManager()
    {
        // day x, content
        loginRemindNotification.Add(1, "notification_dayA");
        loginRemindNotification.Add(2, "notification_dayB");
        loginRemindNotification.Add(4, "notification_dayC");
        loginRemindNotification.Add(6, "notification_dayD");
        // Adds weekly reminders for eight weeks. None of these keys equals 1, 2, 4 or 6, which
        // matters because a repeated key would make Add throw.
        for (int i = 1; i <= 8; i ++)
        {
            loginRemindNotification.Add(i*7, "notification_dayE");
        }
    }

    void Awake()
    {
		_androidNotifier = new NotiControllerAndroid ();
		
		RemindNotification ();

        // The handler ignores both event arguments and only uses the event as a trigger.
        QuabeRex.EventManager.RegisterEvent<bool, bool>(TTEvent.OnEnterMap.ToString(), AddNotifyToken);
    }

    void OnDestroy()
    {
        QuabeRex.EventManager.UnregisterEvent<bool, bool>(TTEvent.OnEnterMap.ToString(), AddNotifyToken);
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            // Regaining focus re-arms both once-per-session actions: the token send and the remote
            // reward check.
            _isAddNotifyToken = false;
            _isRemoteNotificationChecked = false;
        }
    }

    private void AddNotifyToken(bool isAutoShowLevel, bool isTutor)
    {
        if (!_isAddNotifyToken)
        {
            _isAddNotifyToken = true;
            GameServerHelper.Instance.AddNotifyToken();
        }
    }

    /// <summary>
    /// Returns an empty dictionary on the first call after focus returns and null after that. Every
    /// call also clears shown notifications.
    /// </summary>
    public Dictionary<int, int> GetRemoteNotificationReward()
    {
        Dictionary<int, int> result = null;
        if (!_isRemoteNotificationChecked)
        {
            _isRemoteNotificationChecked = true;
            result = new Dictionary<int, int>();
        }

        ClearNotifications();
        ClearRemoteNotifications();

        return result;
    }

    public void ClearRemoteNotifications()
    {
    }

    public void UpdateLifeNotification(EnergyStatus status)
    {
        // Cancel life notification
        CancelScheduledNotifications(LIFE_FULL_NOTI_KEY);

        // Schedule new life notification
        if (!status.IsFull)
        {
			// lastEnergyCount plus one full MaxEnergyTime for each unit beyond the next one. For
			// example, MaxEnergy 5, Energy 2, MaxEnergyTime 1800 and lastEnergyCount 600 give 600
			// + 1800 × 2 = 4200 seconds.
			int seconds = status.lastEnergyCount + status.MaxEnergyTime * (status.MaxEnergy - (status.Energy + 1));
			TimeSpan time = new TimeSpan(0, 0, seconds);
            string content = LangConfig.Current.GetLangByKey("notification_fullEnergy");

            if (_iosNotifier != null)
            {
                // iOS takes an absolute local date, while Android below takes the delay in
                // seconds.
                DateTime newDate = DateTime.Now.Add(time);
                _iosNotifier.NotifyMessageLocally(content, newDate, NotificationManager.LIFE_FULL_NOTI_KEY);
            }
            if (_androidNotifier != null)
            {
               _androidNotifier.SendNotification(LIFE_FULL_NOTI_ID, seconds, content);
            }
        }
    }

    public void CheckAndSetDailyReward()
    {
        ClearNotifications();
        UserModel user = GameManager.Instance.User;
        DateTime now = Get00TimeOfTime(DateTime.Now);
        // LastDailyRewardTime is read as seconds after 1970-01-01. Both times are cut to midnight,
        // so the test below compares calendar days.
        DateTime lastAward = Get00TimeOfTime(new DateTime(1970, 1, 1).AddSeconds(user.LastDailyRewardTime));

		// Runs at most once per calendar day, because the timestamp is updated at the end of this
		// block.
		if (now.Subtract(lastAward).TotalDays >= 1)
		{
            // Cancel login reminder notifications
            CancelScheduledNotifications(LOGIN_REMINDER_NOTI_KEY);

            int sendHour = 7; // fixed time: 07:00 am
            DateTime sendDate = DateTime.Now;
            var diffTime = new TimeSpan();
            // Before 07:00 the base is today at 07:00 and diffTime is the wait until then.
            // Otherwise the base is now and diffTime stays zero.
            if (DateTime.Now.Hour < sendHour) //today
            {
                sendDate = now.AddHours(sendHour);
                diffTime = sendDate.Subtract(DateTime.Now);
            }

            foreach (var item in loginRemindNotification)
            {
                var time = new TimeSpan(item.Key, 0, 0, 0);
                // For example, day 1 becomes 23h45m and day 7 becomes 6d23h45m.
                time = time.Subtract(TimeSpan.FromMinutes(15)); // base on last login time -15 minutes
                string key = item.Value;
                string content = LangConfig.Current.GetLangByKey(key);

                if (_iosNotifier != null)
                {
                    // iOS gets the offset before the Android branch adds diffTime, because
                    // sendDate already contains that wait.
                    _iosNotifier.NotifyMessageLocally(content, sendDate.Add(time), NotificationManager.LOGIN_REMINDER_NOTI_KEY);
                }
                if (_androidNotifier != null)
                {
                    // Android needs a delay from now, so the wait until 07:00 is added. For
                    // example, at 05:00 day 2 gives 47h45m + 2h = 179100 seconds. time is
                    // re-created each iteration, so the additions do not build up.
                    if (diffTime.Ticks > 0)
                    {
                        time = time.Add(diffTime);
                    }
                    // The largest offset is under 57 days, about 4.9 million seconds, which fits
                    // in an int.
                    int seconds = (int)time.TotalSeconds;
                  _androidNotifier.SendNotification(LOGIN_REMINDER_NOTI_ID + item.Key, seconds, content);
                }
            }
            user.LastDailyRewardTime = TimeUtil.GetTimeStamp();
		}
    }

    /// <summary>
    /// On Android the login type is cancelled by looping over every id built from the day table.
    /// Keys other than the two constants cancel nothing on Android.
    /// </summary>
    private void CancelScheduledNotifications(string typeKey)
    {
		if (_iosNotifier != null)
		{
			_iosNotifier.CancelScheduledNotifications (typeKey);
		}
        if (_androidNotifier != null)
        {
            if (typeKey == LIFE_FULL_NOTI_KEY )
            {
               _androidNotifier.CancelNotification(LIFE_FULL_NOTI_ID);
            }
            else if (typeKey == LOGIN_REMINDER_NOTI_KEY)
            {
                foreach (var day in loginRemindNotification)
                {
                    _androidNotifier.CancelNotification(LOGIN_REMINDER_NOTI_ID + day.Key);
                }
            }
        }
    }

    public void ClearNotifications()
    {
        if (_iosNotifier != null)
        {
            _iosNotifier.CleanNotifications();
        }
        if (_androidNotifier != null)
        {
           _androidNotifier.ClearAllNotifications();
        }
    }

    DateTime Get00TimeOfTime(DateTime time)
    {
        // Keeps the date and drops the time of day.
        return new DateTime(time.Year, time.Month, time.Day, 0, 0, 0);
    }

    public  bool ShouldRemindNotification(int levelId)
    {
        return false;
    }

    public  void RemindNotification()
    {
		if (_iosNotifier != null)
		{
			_iosNotifier.RegisterLocalNotification ();
		}
    }

    public  int GetArrivedLocalNotiCount()
    {
		if (_iosNotifier != null)
		{
			_iosNotifier.GetArrivedLocalNotifications ();
		}
        return -1;
    }
	
	/// <summary>
	/// False unless an iOS controller exists and reports notifications as enabled.
	/// </summary>
	public bool IsNotificationOpened()
	{
		bool status = false;
		if (_iosNotifier != null)
		{
			status = _iosNotifier.IsNotificationEnabled ();
        }
        return status;
	}

    /// <summary>
    /// Forwards the test value to each controller that exists.
    /// </summary>
    public void TestNotification(int levelId)
    {
        if (_iosNotifier != null)
        {
            _iosNotifier.Test(levelId);
        }
        if (_androidNotifier != null)
        {
            _androidNotifier.Test(levelId);
        }
    }
}
