// Stand-in for ToastNotifications.Lifetime.INotificationsLifetimeSupervisor: decides when toasts
// show and close, and asks the notifier (and anyone listening) to do it.
using System;
using ToastNotifications.Core;

namespace ToastNotifications.Lifetime
{
    public interface INotificationsLifetimeSupervisor : IDisposable
    {
        void PushNotification(INotification notification);

        void CloseNotification(INotification notification);

        event EventHandler<ShowNotificationEventArgs> ShowNotificationRequested;

        event EventHandler<CloseNotificationEventArgs> CloseNotificationRequested;
    }
}
