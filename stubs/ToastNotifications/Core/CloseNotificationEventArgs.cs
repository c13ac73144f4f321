// Stand-in for ToastNotifications.Core.CloseNotificationEventArgs: names the toast to close.
using System;

namespace ToastNotifications.Core
{
    public class CloseNotificationEventArgs : EventArgs
    {
        public CloseNotificationEventArgs(INotification notification)
        {
            Notification = notification;
        }

        public INotification Notification { get; }
    }
}
