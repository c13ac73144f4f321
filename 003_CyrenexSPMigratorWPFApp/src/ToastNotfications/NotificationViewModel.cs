/*
 * Wraps one stored notification as a ToastNotifications message; the library calls
 * CreateDisplayPart to get a NotificationView bound to this object. Closing marks the notification
 * read, persists it for types other than Error and Information, and publishes
 * NotificationCountMessage so the navigation badge recounts. Ok closes the toast once and, for
 * modules other than Authenticator, publishes the report message carried by the notification.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.Services.NotificationManager;
using System.ComponentModel;
using ToastNotifications.Core;
using ToastNotifications.Messages.Core;
namespace Cyrenex.SPMigrator.WPF.App.ToastNotfications
{
    public class NotificationViewModel : MessageBase<NotificationView>, INotifyPropertyChanged
    {

        private readonly IEventAggregator _eventAggregator;
        private bool isButtonVisible;
        /// <summary>
        /// Guards Ok so that repeated clicks close and publish only once.
        /// </summary>
        private bool _isAllReadyOpened;
        private SKModels.Notifications.Notification notification;
        private readonly INotificationHistoryManager _notificationHistoryManager;

        private string btnName;
        /// <summary>
        /// The button reads "Authenticate" for Authenticator notifications and "Open" otherwise,
        /// and it is shown only when OpenSMReportsMessage is set. The messageOptions argument goes
        /// to the base, while the MessageOptions property, which NotificationView.GetOptions
        /// returns, always gets new options that pause the toast while the mouse is over it.
        /// </summary>
        public NotificationViewModel(INotificationHistoryManager notificationHistoryManager, SKModels.Notifications.Notification notification, MessageOptions messageOptions = null)
            : base(notification.Message, messageOptions)
        {
            _notificationHistoryManager = notificationHistoryManager;
            BtnName = notification.ModuleType == NotificationModuleType.Authenticator ? "Authenticate" : "Open";
            // Resolved from Caliburn's IoC container rather than passed in.
            _eventAggregator = IoC.Get<IEventAggregator>();
            Notification = notification;
            MessageOptions = new MessageOptions
            {
                FreezeOnMouseEnter = true,
                UnfreezeOnMouseLeave = true,
            };
            IsButtonVisible = notification.OpenSMReportsMessage != null;
        }


        public string Title { get; set; }

        public NotificationType NotificationType { get; set; }

        public MessageOptions MessageOptions { get; set; }

        public bool IsButtonVisible
        {
            get { return isButtonVisible; }
            set
            {
                isButtonVisible = value;
                NotifyOnPropertyChange("IsButtonVisible");
            }
        }

        public SKModels.Notifications.Notification Notification
        {
            get
            {
                return notification;
            }
            set
            {
                notification = value;
                NotifyOnPropertyChange("Notification");
            }
        }

        /// <summary>
        /// Set by Close to the notification it has just marked read.
        /// </summary>
        public SKModels.Notifications.Notification SeenNotification { get; set; }
        public string BtnName
        {
            get
            {
                return btnName;
            }

            set
            {
                btnName = value;
            }
        }

        /// <summary>
        /// Called by the library to build the view; the view keeps this instance as its
        /// DataContext.
        /// </summary>
        protected override NotificationView CreateDisplayPart()
        {
            return new NotificationView(this);
        }

        /// <summary>
        /// Marks the item read before persisting, so UpdateNotification receives the read flag.
        /// Error and Information notifications skip persistence but still trigger the badge
        /// recount.
        /// </summary>
        public override void Close()
        {
            notification.IsRead = true;
            SeenNotification = notification;
            if (notification.NotificationType != NotificationType.Error && notification.NotificationType != NotificationType.Information)
                _notificationHistoryManager.UpdateNotification(notification);

            _eventAggregator.PublishOnUIThread(new NotificationCountMessage());
            base.Close();
        }
        /// <summary>
        /// Close runs first, so the item is marked read before any report message is published.
        /// </summary>
        public void Ok()
        {
            if (!_isAllReadyOpened)
            {
                _isAllReadyOpened = true;
                Close();
                if (Notification.ModuleType == NotificationModuleType.Authenticator)
                {

                }
                else
                {
                    
                    // Prefers the SecuritySessionReport inside DummySMReportMessage and falls back
                    // to OpenSMReportsMessage when it is null. Nothing is published when
                    // DummySMReportMessage itself is null.
                    if (Notification?.DummySMReportMessage != null)
                    {
                        if (Notification.DummySMReportMessage.SecuritySessionReport != null)
                            _eventAggregator.PublishOnUIThread(Notification.DummySMReportMessage.SecuritySessionReport);
                        else
                        {
                            _eventAggregator.PublishOnUIThread(Notification.OpenSMReportsMessage);
                        }
                        _eventAggregator.PublishOnUIThread(new NotificationCountMessage());
                    }

                }
            }

        }
        /// <summary>
        /// Left empty, so option changes from the library are not applied to the view.
        /// </summary>
        protected override void UpdateDisplayOptions(NotificationView displayPart, MessageOptions options)
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged by name; IsButtonVisible and Notification are the setters here
        /// that call it.
        /// </summary>
        protected void NotifyOnPropertyChange(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }



}
