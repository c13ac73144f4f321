using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using System;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// A warning with a title and a message. Shown with only a close button (a screen telling why an
    /// action cannot run), or with a proceed button and a cancel button (a screen asking whether to go
    /// on); proceeding returns Ok, closing or cancelling returns Close.
    /// </summary>
    public class WarningActionDialogViewModel : DialogBase
    {
        private string title;
        private string message;
        private string proceedText;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        public string ProceedText
        {
            get { return proceedText; }
            set
            {
                proceedText = value;
                NotifyOfPropertyChange(() => ProceedText);
            }
        }

        public Visibility ProceedVisibility { get; set; }
        public Visibility CancelVisibility { get; set; }

        /// <summary>
        /// A warning of the screen parentId with only a close button.
        /// </summary>
        public WarningActionDialogViewModel(IEventAggregator eventAggregator, Guid parentId, string title, string message)
            : base(eventAggregator, null, parentId)
        {
            Title = title;
            Message = message;
            ProceedVisibility = CancelVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A warning asking whether to go on: OkCancel (or Confirmation) shows both buttons, Ok or Yes only the
        /// proceed button, anything else only the close button.
        /// </summary>
        public WarningActionDialogViewModel(string title, string message, string proceedText, DialogButtons buttons)
        {
            Title = title;
            Message = message;
            ProceedText = proceedText;
            ProceedVisibility = buttons == DialogButtons.No ? Visibility.Collapsed : Visibility.Visible;
            CancelVisibility = buttons == DialogButtons.OkCancel || buttons == DialogButtons.Confirmation ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ProceedAction()
        {
            Proceed(null);
        }
    }
}
