/*
 * Wraps an Android Java object and forwards local notification scheduling, cancellation and
 * clearing to static Java methods. Each call is skipped if the wrapped object is null.
 * Notifications are addressed by integer id, so cancelling needs the same id that was used to
 * schedule.
 */
using UnityEngine;

public class NotiControllerAndroid
{
    private static readonly string AndroidClassName = "com.renvevan.localpush.AndroidNotificator";
    private AndroidJavaObject _notiObject;

    public NotiControllerAndroid()
    {
        _notiObject = new AndroidJavaObject(AndroidClassName);
    }

    private string defaultTitle {
        get { return "Tasty Treats"; }
    }

	public void SendNotification(int id, int delay, string content, string ticker = "", string title = "")
	{
        // Only an empty string gets the default. A null title or ticker is passed to Java
        // unchanged.
        if (title == string.Empty)
        {
            title = defaultTitle;
        }

        if (ticker == string.Empty)
        {
            ticker = content;
        }

		string bundle = Application.bundleIdentifier;

        if (_notiObject != null)
        {
            // The array order has to match the Java startAlarm parameters: ticker, title, content,
            // package identifier, delay, id.
            _notiObject.CallStatic("startAlarm", new object[]
            {
                    ticker,
                    title,
                    content,
                    bundle,
                    delay,
                    id
            });
        }
	}

	public void CancelNotification(int id)
	{
        if (_notiObject != null)
        {
            _notiObject.CallStatic("cancelNotification", id);
        }
	}	

	public void ClearAllNotifications()
	{
        if (_notiObject != null)
        {
            _notiObject.CallStatic("clearAll");
        }
	}

	/// <summary>
	/// Manual test hook. Values 1 and 2 schedule id 1, 3 cancels id 1, and 4 cancels then
	/// reschedules id 2. Any other value does nothing.
	/// </summary>
	public void Test(int levelid)
	{
        if (levelid == 1)
        {
            SendNotification(1, 5, "1", "1", "1");
        }
        if (levelid == 2)
        {
            // The title is omitted here, so the default title is used.
            SendNotification(1, 15, "k", "k");
        }
        if (levelid == 3)
        {
           CancelNotification(1);
        }
        if (levelid == 4)
        {
            CancelNotification(2);
            SendNotification(2, 5, "2", "2");
        }    
	}
}
