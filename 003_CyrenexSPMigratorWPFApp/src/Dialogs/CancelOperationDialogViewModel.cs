/*
 * Dialog view model holding the text shown when cancelling a migration that is still running, with
 * a default in-progress notice when the caller passes null or an empty string.
 */
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    public class CancelOperationDialogViewModel : MetroDialogViewModel
    {
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        private string message = "The migration is in progress for few items.";

        public CancelOperationDialogViewModel(string msg = null)
        {
            Message = string.IsNullOrEmpty(msg) ? "The migration is in progress for few items" : msg;
        }
    }
}
