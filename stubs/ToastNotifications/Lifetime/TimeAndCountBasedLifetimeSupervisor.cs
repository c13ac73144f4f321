// Stand-in for ToastNotifications.Lifetime.TimeAndCountBasedLifetimeSupervisor: each toast closes
// after its lifetime (a frozen one waits until it may close); past the maximum count the oldest
// shown toast closes to make room.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ToastNotifications.Core;

namespace ToastNotifications.Lifetime
{
    public class TimeAndCountBasedLifetimeSupervisor : INotificationsLifetimeSupervisor
    {
        private readonly TimeSpan _notificationLifetime;
        private readonly int _maximumNotificationCount;
        private readonly object _lock = new object();
        private readonly List<INotification> _shown = new List<INotification>();
        private readonly Dictionary<INotification, DateTime> _shownAt = new Dictionary<INotification, DateTime>();
        private Timer _timer;

        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            _notificationLifetime = notificationLifetime;
            _maximumNotificationCount = maximumNotificationCount?.Count ?? int.MaxValue;
        }

        public event EventHandler<ShowNotificationEventArgs> ShowNotificationRequested;

        public event EventHandler<CloseNotificationEventArgs> CloseNotificationRequested;

        public void PushNotification(INotification notification)
        {
            INotification oldest = null;
            lock (_lock)
            {
                if (_shown.Count >= _maximumNotificationCount)
                    oldest = _shown[0];
            }
            if (oldest != null)
                CloseNotification(oldest);

            lock (_lock)
            {
                _shown.Add(notification);
                _shownAt[notification] = DateTime.Now;
                if (_timer == null)
                    _timer = new Timer(_ => CloseExpired(), null, TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(200));
            }
            ShowNotificationRequested?.Invoke(this, new ShowNotificationEventArgs(notification));
        }

        public void CloseNotification(INotification notification)
        {
            lock (_lock)
            {
                if (!_shown.Remove(notification))
                    return;
                _shownAt.Remove(notification);
            }
            CloseNotificationRequested?.Invoke(this, new CloseNotificationEventArgs(notification));
        }

        private void CloseExpired()
        {
            List<INotification> expired;
            lock (_lock)
            {
                var now = DateTime.Now;
                expired = _shown.Where(n => n.CanClose && now - _shownAt[n] >= _notificationLifetime).ToList();
                // A frozen toast starts its lifetime again once it may close.
                foreach (var frozen in _shown.Where(n => !n.CanClose).ToList())
                    _shownAt[frozen] = now;
            }
            foreach (var notification in expired)
                CloseNotification(notification);
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
