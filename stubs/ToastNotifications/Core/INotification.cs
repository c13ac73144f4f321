// Stand-in for ToastNotifications.Core.INotification: one toast, with the part that displays it.
using System;

namespace ToastNotifications.Core
{
    public interface INotification
    {
        /// <summary>Given by the notifier when the toast is queued.</summary>
        int Id { get; set; }

        string Message { get; }

        /// <summary>False while the toast is frozen (the mouse is over it); it then stays open.</summary>
        bool CanClose { get; set; }

        NotificationDisplayPart DisplayPart { get; }

        /// <summary>Lets the notifier close the toast when the toast asks to close.</summary>
        void Bind(Action<INotification> closeAction);

        void Close();
    }
}
