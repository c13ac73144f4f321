/*
 * View model for a yes/no confirmation dialog with an optional link. The full constructor first
 * runs the constructor taking two strings and a width, which shows both buttons, sets the yes
 * label to "YES" and enables the close button. It then overrides those defaults from its own
 * arguments. Title, Message, YesText, the width, the close flag, the link visibility and the link
 * label raise change notifications so bound views refresh; ShowYes, ShowNo and
 * DialogIconVisibility do not. OpenUrl opens the link kept by the full constructor.
 */
using Cyrenex.SPMigrator.SKModels;
using System;
using System.Diagnostics;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    public class ConfirmDialogViewModel : MetroDialogManager.MetroDialogViewModel
    {
        private string title;
        private string message;
        private string yesText;
        private int yesTextButtonWidth;
        private bool showCloseButton;
        /// <summary>
        /// Link label used unless the full constructor receives a non-empty uriText.
        /// </summary>
        private string hyperlinkText = Constant.DownloadNow;
        private Visibility navigateURIVisibility = Visibility.Collapsed;
        private Uri _navigateURI;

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

        public string YesText
        {
            get { return yesText; }
            set
            {
                yesText = value;
                NotifyOfPropertyChange(() => YesText);
            }
        }

        /// <summary>
        /// Auto-property without change notification, so changing it after the view has bound is
        /// not pushed to the view.
        /// </summary>
        public Visibility ShowYes { get; set; }
        /// <summary>Whether the message shows beside an icon; set by the constructor only.</summary>
        public Visibility DialogIconVisibility { get; set; } = Visibility.Collapsed;
        public Visibility ShowNo { get; set; }

        public int YesTextButtonWidth
        {
            get { return yesTextButtonWidth; }
            set
            {
                yesTextButtonWidth = value;
                NotifyOfPropertyChange(() => YesTextButtonWidth);
            }
        }

        public bool ShowCloseButton
        {
            get { return showCloseButton; }
            set
            {
                showCloseButton = value;
                NotifyOfPropertyChange(() => ShowCloseButton);
            }
        }

        public Visibility NavigateURIVisibility
        {
            get { return navigateURIVisibility; }
            set
            {
                navigateURIVisibility = value;
                NotifyOfPropertyChange(() => NavigateURIVisibility);
            }
        }

        public string HyperLinkText
        {
            get => hyperlinkText;
            set
            {
                hyperlinkText = value;
                NotifyOfPropertyChange(() => HyperLinkText);
            }
        }

        /// <summary>
        /// Example: buttons No with a uri shows only the No button and the link, and YesText still
        /// replaces "YES" even though the yes button is hidden.
        /// </summary>
        public ConfirmDialogViewModel(string title, string message, string yesText, DialogButtons buttons, int yesTextWidth = 80, bool showCloseBtn = true, Uri uri = null, string uriText = null, bool dialogIcon = false) : this(title, message, yesTextWidth)
        {
            YesText = yesText;
            DialogIconVisibility = dialogIcon ? Visibility.Visible : Visibility.Collapsed;
            // A buttons value other than these three cases leaves both buttons visible, as the
            // chained constructor set them.
            switch (buttons)
            {
                case DialogButtons.Confirmation:
                    ShowNo = ShowYes = Visibility.Visible;
                    break;
                case DialogButtons.Yes:
                    ShowYes = Visibility.Visible;
                    ShowNo = Visibility.Collapsed;
                    break;
                case DialogButtons.No:
                    ShowNo = Visibility.Visible;
                    ShowYes = Visibility.Collapsed;
                    break;
            }
            ShowCloseButton = showCloseBtn;

            // The link shows only when a uri is given; _navigateURI keeps it for OpenUrl.
            if (uri != null)
            {
                _navigateURI = uri;
                NavigateURIVisibility = Visibility.Visible;
            }
            else
                NavigateURIVisibility = Visibility.Collapsed;

            // A null or empty uriText keeps the default label from the field initializer.
            if (!string.IsNullOrEmpty(uriText))
            {
                HyperLinkText = uriText;
            }
        }
        /// <summary>A confirmation with both buttons whose yes button reads yesText.</summary>
        public ConfirmDialogViewModel(string title, string message, string yesText) : this(title, message)
        {
            YesText = yesText;
        }
        /// <summary>
        /// Base for the other constructors: both buttons visible, yes label "YES", width defaulting
        /// to 80, close button shown.
        /// </summary>
        public ConfirmDialogViewModel(string title, string message, int yesTextWidth = 80)
        {
            Title = title;
            Message = message;
            ShowNo = ShowYes = Visibility.Visible;
            YesText = "YES";
            YesTextButtonWidth = yesTextWidth;
            ShowCloseButton = true;
        }

        /// <summary>
        /// Passes the stored link to Process.Start to open it; the link is set only by the full
        /// constructor, and only when uri is non-null.
        /// </summary>
        public void OpenUrl()
        {
            Process.Start(_navigateURI.ToString());
        }
    }
}
