// Stand-in for Xamarin.Mac's Foundation.NSUserNotificationCenter: no notification centre is shown here; each delivered
// notification is written to the console and kept in DeliveredNotifications, the latest last.
using System;
using System.Collections.Generic;

namespace Foundation
{
    public class NSUserNotificationCenter : NSObject
    {
        private readonly List<NSUserNotification> delivered = new List<NSUserNotification>();

        public static NSUserNotificationCenter DefaultUserNotificationCenter { get; } = new NSUserNotificationCenter();

        public NSUserNotification[] DeliveredNotifications
        {
            get
            {
                lock (delivered)
                {
                    return delivered.ToArray();
                }
            }
        }

        public void DeliverNotification(NSUserNotification notification)
        {
            lock (delivered)
            {
                delivered.Add(notification);
            }
            Console.WriteLine(notification.HasActionButton
                ? $"[{notification.Title}] {notification.InformativeText} [{notification.ActionButtonTitle}]"
                : $"[{notification.Title}] {notification.InformativeText}");
        }
    }
}
