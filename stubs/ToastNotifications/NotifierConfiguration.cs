// Stand-in for ToastNotifications.NotifierConfiguration: what a Notifier is built with.
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications
{
    public class NotifierConfiguration
    {
        public IPositionProvider PositionProvider { get; set; }

        public INotificationsLifetimeSupervisor LifetimeSupervisor { get; set; }

        public Dispatcher Dispatcher { get; set; }

        public DisplayOptions DisplayOptions { get; } = new DisplayOptions();
    }
}
