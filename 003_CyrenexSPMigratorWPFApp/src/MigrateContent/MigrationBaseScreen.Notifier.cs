using System.Windows;
using Cyrenex.SPMigrator.Helper.Notification;
using Cyrenex.SPMigrator.SKModels.Events;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// The screen follows the services' run (MigrationConfig.Notifier = this): the last progress
    /// message is shown, and a failure of the action as a whole opens the action failure dialog.
    /// </summary>
    public partial class MigrationBaseScreen : INotifier
    {
        private string progressMessage;

        /// <summary>The last progress message of the run.</summary>
        public string ProgressMessage
        {
            get { return progressMessage; }
            set { progressMessage = value; NotifyOfPropertyChange(() => ProgressMessage); }
        }

        public virtual void NotifyProgress(string message)
        {
            ProgressMessage = message;
        }

        public virtual void MigrationExceptionCaught(GenericExceptionEventArgs e)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                ShowActionFailureDialog(e);
            else
                dispatcher.Invoke(() => ShowActionFailureDialog(e));
        }
    }
}
