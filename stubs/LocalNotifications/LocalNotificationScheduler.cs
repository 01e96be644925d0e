// Stand-in for the device's local-notification Java plug-in (com.ea.local_notification_scheduler.LocalNotificationScheduler),
// reached through AndroidJavaClass by LocalNotificationManager: it schedules a notification a number of seconds ahead
// (its id is its category, as the game expects), cancels by category or all, counts and clears them, and when one is
// due (game time) it is received: the game's registered object gets the registered call back with the notification's
// {"userData", "category"}. A new program start (the callback registered again) begins with none scheduled.
// Read-back for the host's screen: Scheduled().
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotificationScheduler
{
    private sealed class Notification
    {
        public int Id;
        public float Due;
        public string Title;
        public string UserData;
        public int Category;
    }

    private static readonly List<Notification> _scheduled = new List<Notification>();
    private static readonly List<Notification> _received = new List<Notification>();
    private static string _callbackObject;
    private static string _callbackMethod;
    private static int _lastId;

    internal static object CallStatic(string method, object[] args)
    {
        switch (method)
        {
            case "RegisterLocalNotificationCallback":
                _scheduled.Clear();
                _received.Clear();
                _callbackObject = (string)args[0];
                _callbackMethod = (string)args[1];
                EngineLoop.BeforeUpdate -= DeliverDue;
                EngineLoop.BeforeUpdate += DeliverDue;
                return null;
            case "ScheduleLocalNotification":
                int category = (int)args[6];
                Notification n = new Notification { Id = category != 0 ? category : 1000 + ++_lastId, Due = Time.realtimeSinceStartup + (int)args[1], Title = (string)args[2], UserData = (string)args[5], Category = category };
                _scheduled.Add(n);
                return n.Id;
            case "CancelNotification":
                return _scheduled.RemoveAll(x => x.Category == (int)args[1]);
            case "CancelAllNotifications":
                _scheduled.Clear();
                return null;
            case "ClearReceivedNotifications":
                _received.Clear();
                return null;
            case "GetNotificationCount":
                return _scheduled.Count;
        }
        return null;
    }

    /// The notifications waiting, one a line: id, seconds until due and title.
    public static List<string> Scheduled()
    {
        List<string> lines = new List<string>();
        foreach (Notification n in _scheduled)
            lines.Add("#" + n.Id + " in " + Mathf.CeilToInt(n.Due - Time.realtimeSinceStartup) + " s \"" + n.Title + "\"");
        return lines;
    }

    private static void DeliverDue()
    {
        foreach (Notification n in _scheduled.FindAll(x => x.Due <= Time.realtimeSinceStartup))
        {
            _scheduled.Remove(n);
            _received.Add(n);
            GameObject target = GameObject.Find(_callbackObject);
            if (target != null)
                target.SendMessage(_callbackMethod, "{\"userData\":\"" + n.UserData + "\",\"category\":" + n.Category + "}", SendMessageOptions.DontRequireReceiver);
        }
    }
}
