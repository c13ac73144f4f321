/*
 * Shows toast notifications in the top-right corner of the main window. It also keeps an in-memory
 * queue of the notifications it has toasted. Notifications that are not Info or Logger are saved
 * through the history manager and published with a count-change message. When a toast closes, its
 * notification is taken off the queue, updated in history, and the count message is sent again.
 * UI-type notifications whose text matches a known set of phrases are dropped entirely.
 */
using MahApps.Metro.Controls;
using Cyrenex.SPMigrator.Services.NotificationManager;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ToastNotifications;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using System;
using System.Threading.Tasks;
using ToastNotifications.Core;

namespace Cyrenex.SPMigrator.WPF.App.ToastNotfications.NotificationManager
{
    public class NotificationManager : INotificationManager
    {
        readonly Notifier _notifier;
        private List<string> _uiErrors;
        private readonly INotificationHistoryManager _notificationHistoryManager;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Works as a queue of toasted notifications, oldest first. The close handler relies on
        /// this order.
        /// </summary>
        private readonly List<Cyrenex.SPMigrator.SKModels.Notifications.Notification> _notifications;

        public NotificationManager(INotificationHistoryManager notificationHistoryManager, IEventAggregator eventAggregator)
        {
            try
            {
                _eventAggregator = eventAggregator;
                _notificationHistoryManager = notificationHistoryManager;
                SetUiErrors();
                _notifications = new List<SKModels.Notifications.Notification>();
                _notifier = new Notifier(cfg =>
                {
                    // First() requires at least one open MetroWindow when this constructor runs.
                    cfg.PositionProvider = new WindowPositionProvider(
                        parentWindow: Application.Current.Windows.OfType<MetroWindow>().First(),
                        corner: Corner.TopRight,
                        offsetX: 10,
                        offsetY: 40);

                    // Each toast closes after 12 seconds, and no more than four are shown at once.
                    cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(TimeSpan.FromSeconds(12), MaximumNotificationCount.FromCount(4));
                    // Every close, whether by timeout or by the count limit, goes through this
                    // handler.
                    cfg.LifetimeSupervisor.CloseNotificationRequested += LifetimeSupervisor_CloseNotificationRequested;

                    cfg.Dispatcher = Application.Current.Dispatcher;

                    cfg.DisplayOptions.TopMost = false;
                    cfg.DisplayOptions.Width = 350;
                });
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// Finds the notification that belongs to the closing toast. If the toast recorded a
        /// SeenNotification, that exact object is removed from the queue. Otherwise the oldest
        /// entry is assumed to be the one closing. For example, with A and B queued: B's toast
        /// closes after being seen, so B is removed; A then times out with no SeenNotification, so
        /// index 0, which is A, is removed. Toasts that are not NotificationViewModel are ignored.
        /// </summary>
        private async void LifetimeSupervisor_CloseNotificationRequested(object sender, CloseNotificationEventArgs e)
        {
            INotification notification = e.Notification;

            if (notification is NotificationViewModel viewModel)
            {
                var saveNotification = viewModel.SeenNotification ?? _notifications[0];

                if(viewModel.SeenNotification == null)
                {
                    _notifications.RemoveAt(0);
                } else
                {
                    _notifications.Remove(saveNotification);
                }

                await _notificationHistoryManager.UpdateNotification(saveNotification);

                _eventAggregator.PublishOnUIThread(new NotificationCountMessage());
            }
        }

        /// <summary>
        /// UI notifications whose message contains any of these phrases are suppressed. The check
        /// ignores case.
        /// </summary>
        private void SetUiErrors()
        {
            _uiErrors = new List<string>
            {
                @"child window",
                @"LifetimeScope",
                @"target of invocation",
            };
        }

        /// <summary>
        /// Publish message for Notification Toast of SKApp.
        /// </summary>
        public async Task NotifyToast(SKModels.Notifications.Notification notification)
        {
            // Null is dropped. Non-UI notifications always pass. A UI notification is dropped when
            // its message contains one of the suppressed phrases, for example "Exception has been
            // thrown by the target of invocation."
            if (notification != null && 
                (notification.NotificationType != NotificationType.UI 
                || !_uiErrors.Any(s => !string.IsNullOrEmpty(notification.Message) && notification.Message.ToLower().Contains(s.ToLower()))))
            {
                // The time is stamped with local time, and every accepted notification is queued
                // so the close handler can match it later.
                notification.Time = DateTime.Now;
                _notifications.Add(notification);

                // Info and Logger notifications are only toasted. They are not saved, published or
                // counted.
                if (notification.NotificationType != NotificationType.Info
                    && notification.NotificationType != NotificationType.Logger)
                {
                    await _notificationHistoryManager.SaveNotificationAsync(notification);
                    _eventAggregator.PublishOnUIThread(notification);
                    _eventAggregator.PublishOnUIThread(new NotificationCountMessage());
                }    

                // Notify runs on the application dispatcher, and the await waits until that queued
                // call has run.
                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _notifier.Notify<NotificationViewModel>(() => new NotificationViewModel(_notificationHistoryManager, notification));
                }));
            }
        }

        /// <summary>
        /// Notify toast for Backup scheduled items.
        /// </summary>
        public async Task NotifyScheduledItemToast(Cyrenex.SPMigrator.SKModels.Notifications.Notification notification)
        {
            // Unlike NotifyToast, there is no type or message filter here. Every non-null
            // notification is saved, published and toasted.
            if (notification != null)
            {
                notification.Time = DateTime.Now;
                _notifications.Add(notification);

                await _notificationHistoryManager.SaveNotificationAsync(notification);
                _eventAggregator.PublishOnUIThread(notification);
                _eventAggregator.PublishOnUIThread(new NotificationCountMessage());

                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _notifier.Notify<NotificationViewModel>(() => new NotificationViewModel(_notificationHistoryManager, notification));
                }));
            }
        }
    }
}
