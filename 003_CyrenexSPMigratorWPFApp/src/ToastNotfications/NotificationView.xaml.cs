/*
 * Visual part of one toast notification for the ToastNotifications library. The constructor binds
 * the XAML to the given NotificationViewModel as its DataContext, and the two overrides report
 * that view model's message text and MessageOptions back to the library.
 */
using Cyrenex.SPMigrator.SKModels.Notifications;
using System.Windows;
using System.Windows.Controls;
using ToastNotifications.Core;
namespace Cyrenex.SPMigrator.WPF.App.ToastNotfications
{
    /// <summary>
    /// Interaction logic for NotificationView.xaml
    /// </summary>
    public partial class NotificationView : NotificationDisplayPart
    {

        private readonly NotificationViewModel notificationViewModel;

        public NotificationView(NotificationViewModel notificationViewModel)
        {
            InitializeComponent();

            this.notificationViewModel = notificationViewModel;
            this.DataContext = notificationViewModel;
        }

        public override string GetMessage()
        {
            return notificationViewModel.Message;
        }

        public override MessageOptions GetOptions()
        {
            return notificationViewModel.MessageOptions;
        }
    }
}
