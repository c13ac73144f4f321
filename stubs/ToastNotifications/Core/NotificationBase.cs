// Stand-in for ToastNotifications.Core.NotificationBase: a toast that asks its notifier to close it.
using System;

namespace ToastNotifications.Core
{
    public abstract class NotificationBase : INotification
    {
        private Action<INotification> _closeAction;

        protected NotificationBase(string message, MessageOptions options)
        {
            Message = message;
            Options = options ?? new MessageOptions();
        }

        public int Id { get; set; }

        public string Message { get; }

        public MessageOptions Options { get; }

        public bool CanClose { get; set; } = true;

        public abstract NotificationDisplayPart DisplayPart { get; }

        public void Bind(Action<INotification> closeAction)
        {
            _closeAction = closeAction;
        }

        /// <summary>Asks the notifier to close this toast; without a notifier it does nothing.</summary>
        public virtual void Close()
        {
            _closeAction?.Invoke(this);
        }
    }
}
