// Stand-in for ToastNotifications.Lifetime.ShowNotificationEventArgs: names the toast to show.
using System;
using ToastNotifications.Core;

namespace ToastNotifications.Lifetime
{
    public class ShowNotificationEventArgs : EventArgs
    {
        public ShowNotificationEventArgs(INotification notification)
        {
            Notification = notification;
        }

        public INotification Notification { get; }
    }
}
