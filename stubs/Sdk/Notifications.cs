// Stand-in for Simple Android Notifications: scheduled notifications are recorded and printed; none is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Message }

    public static class NotificationManager
    {
        /// <summary>The notifications now scheduled: when (from now), title and text.</summary>
        public static readonly List<(TimeSpan delay, string title, string message)> Scheduled = new List<(TimeSpan, string, string)>();

        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Message)
        {
            Scheduled.Add((delay, title, message));
            Debug.Log("Notification in " + delay + ": " + title + " - " + message);
            return Scheduled.Count;
        }

        public static void CancelAll()
        {
            if (Scheduled.Count > 0) Debug.Log("Notifications cancelled: " + Scheduled.Count);
            Scheduled.Clear();
        }
    }
}
