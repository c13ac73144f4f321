// Stand-in for ToastNotifications.Core.NotificationDisplayPart: the control that shows one toast.
using System.Windows.Controls;
using System.Windows.Input;

namespace ToastNotifications.Core
{
    public abstract class NotificationDisplayPart : UserControl
    {
        public INotification Notification { get; private set; }

        public virtual string GetMessage() => Notification?.Message;

        public virtual MessageOptions GetOptions() => new MessageOptions();

        /// <summary>Joins the control to its toast; the mouse then freezes and unfreezes it as its options say.</summary>
        public void Bind(INotification notification)
        {
            Notification = notification;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (Notification != null && (GetOptions()?.FreezeOnMouseEnter ?? false))
                Notification.CanClose = false;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (Notification != null && (GetOptions()?.UnfreezeOnMouseLeave ?? false))
                Notification.CanClose = true;
        }
    }
}
