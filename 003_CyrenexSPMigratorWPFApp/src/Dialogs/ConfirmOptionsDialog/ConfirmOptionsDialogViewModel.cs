/*
 * Backs a confirmation dialog that shows a message, a checkbox, optional info text with an icon,
 * and a warning flag. Every assignment to IsChecked goes through a filter. While IsBrowserAuth is
 * true, that filter stores false and raises the warning, so the box can't be ticked under browser
 * authentication. Proceed hands off to the base class's Proceed with both arguments null.
 */
namespace Cyrenex.SPMigrator.WPF.App.Dialogs.ConfirmOptionsDialog
{
    public class ConfirmOptionsDialogViewModel : DialogBase
    {
        private bool isChecked;

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = GetValue(value);
                NotifyOfPropertyChange(() => IsChecked);
            }
        }

        /// <summary>
        /// Returns the value to store for IsChecked. With IsBrowserAuth true, a set to true yields
        /// false and turns ShowWarningMsg on. Otherwise the input passes through. This class never
        /// clears the warning flag.
        /// </summary>
        private bool GetValue(bool value)
        {
            if (IsBrowserAuth)
            {
                ShowWarningMsg = true;
                return false;
            }
            else
                return value;
        }

        private string message;
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        private bool showInfoIcon;
        public bool ShowInfoIcon
        {
            get
            {
                return showInfoIcon;
            }
            set
            {
                showInfoIcon = value;
                NotifyOfPropertyChange(() => ShowInfoIcon);
            }
        }

        private string infoMsg;
        public string InfoMsg
        {
            get
            {
                return infoMsg;
            }
            set
            {
                infoMsg = value;
                NotifyOfPropertyChange(() => InfoMsg);
            }
        }

        /// <summary>
        /// This auto-property raises no change notification. It only affects values assigned after
        /// it is set, and it defaults to false. So the constructor's isChecked is always stored
        /// unchanged.
        /// </summary>
        public bool IsBrowserAuth { get; set; }

        private bool showWarningMsg;
        public bool ShowWarningMsg
        {
            get
            {
                return showWarningMsg;
            }
            set
            {
                showWarningMsg = value;
                NotifyOfPropertyChange(() => ShowWarningMsg);
            }
        }

        public ConfirmOptionsDialogViewModel(bool isChecked, string msg)
        {
            IsChecked = isChecked;
            Message = msg;
        }
        public ConfirmOptionsDialogViewModel() { }

        public void Proceed()
        {
            this.Proceed(null, null);
        }
    }
}
