// Stand-in for the Area730 local notifications plug-in (Area730.Notifications): it records the
// notifications scheduled; one with the id of a pending one replaces it, as Android does.
using System;
using System.Collections.Generic;

namespace Area730.Notifications
{
    public class NotificationInstance
    {
        public int id;
        public string title;
        public string body;
        public string ticker;
        public TimeSpan delay;
        public bool autoCancel;
        public int defaults;
        public string largeIcon;
    }

    public class NotificationBuilder
    {
        readonly NotificationInstance notification;

        public NotificationBuilder(int _id, string _title, string _body)
        {
            notification = new NotificationInstance { id = _id, title = _title, body = _body };
        }

        public NotificationBuilder setDelay(TimeSpan _delay) { notification.delay = _delay; return this; }
        public NotificationBuilder setTicker(string _ticker) { notification.ticker = _ticker; return this; }
        public NotificationBuilder setAutoCancel(bool _autoCancel) { notification.autoCancel = _autoCancel; return this; }
        public NotificationBuilder setDefaults(int _defaults) { notification.defaults = _defaults; return this; }
        public NotificationBuilder setLargeIcon(string _icon) { notification.largeIcon = _icon; return this; }

        public NotificationInstance build()
        {
            return notification;
        }
    }

    public static class AndroidNotifications
    {
        /// <summary>The notifications waiting to show, oldest first.</summary>
        public static readonly List<NotificationInstance> scheduled = new List<NotificationInstance>();

        public static void clearAll()
        {
            scheduled.Clear();
        }

        /// <summary>
        /// Nothing is shown, and nothing leaves the list when the delay passes; the plug-in hands
        /// the notification to Android, which posts it after the delay.
        /// </summary>
        public static void scheduleNotification(NotificationInstance _notification)
        {
            UnityEngine.Debug.Log("Notifications: scheduled in " + _notification.delay + ": " + _notification.title + " - " + _notification.body);
            scheduled.RemoveAll(n => n.id == _notification.id);
            scheduled.Add(_notification);
        }
    }
}
