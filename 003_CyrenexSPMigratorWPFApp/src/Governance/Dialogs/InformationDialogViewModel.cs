/*
 * Backs an information dialog shown in a MahApps child window. It holds a title, a message,
 * hyperlink text, the site URL pairs in CurrentUserUnAuthorizedSiteUrls and a jobs summary line,
 * and each setter raises a property change so bound controls refresh. One constructor fills all of
 * these from a job result, and the other shows only a title with the license panel. OnLinkClick
 * may publish a navigation message before it closes the dialog, and OpenUrl hands a site link to
 * the shell.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Messages;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    public class InformationDialogViewModel : DialogBase
    {
        #region Declarations and Properties

        private string hyperLinkMessage;

        public string HyperLinkMessage
        {
            get { return hyperLinkMessage; }
            set
            {
                hyperLinkMessage = value;
                NotifyOfPropertyChange(() => HyperLinkMessage);
            }
        }

        private string message;

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        private Visibility hyperLinkVisibility;

        public Visibility HyperLinkVisibility
        {
            get { return hyperLinkVisibility; }
            set
            {
                hyperLinkVisibility = value;
                NotifyOfPropertyChange(() => HyperLinkVisibility);
            }
        }

        /// <summary>
        /// Neither constructor sets it, so it keeps its default until something assigns it;
        /// OnLinkClick compares it with MigrationModule.Governance.
        /// </summary>
        public MigrationModule Module { get; set; }

        /// <summary>
        /// SiteUrlsVisbility is derived from this list only in the first constructor, so assigning
        /// a new list later does not change that panel's visibility.
        /// </summary>
        private List<KeyValuePair<string, string>> currentUserUnAuthorizedSiteUrls;

        public List<KeyValuePair<string, string>> CurrentUserUnAuthorizedSiteUrls
        {
            get { return currentUserUnAuthorizedSiteUrls; }
            set
            {
                currentUserUnAuthorizedSiteUrls = value;
                NotifyOfPropertyChange(() => CurrentUserUnAuthorizedSiteUrls);
            }
        }

        /// <summary>
        /// Starts Collapsed so the site list stays hidden when the title-only constructor is used.
        /// </summary>
        private Visibility siteUrlsVisbility = Visibility.Collapsed;

        public Visibility SiteUrlsVisbility
        {
            get { return siteUrlsVisbility; }
            set
            {
                siteUrlsVisbility = value;
                NotifyOfPropertyChange(() => SiteUrlsVisbility);
            }
        }

        /// <summary>
        /// Stays Collapsed unless the title-only constructor makes it Visible.
        /// </summary>
        private Visibility licenseInfoVisbility = Visibility.Collapsed;

        public Visibility LicenseInfoVisbility
        {
            get { return licenseInfoVisbility; }
            set
            {
                licenseInfoVisbility = value;
                NotifyOfPropertyChange(() => LicenseInfoVisbility);
            }
        }

        private string jobsWarningMessage;

        public string JobsWarningMessage
        {
            get { return jobsWarningMessage; }
            set
            {
                jobsWarningMessage = value;
                NotifyOfPropertyChange(() => JobsWarningMessage);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The site list is assigned first so its panel's visibility is decided from that same
        /// list; every other display property is copied straight from the arguments.
        /// </summary>
        public InformationDialogViewModel(IEventAggregator eventAggregator, string title, string msg, Visibility linkVisibility, string linkMsg, int jobsCount
            , List<KeyValuePair<string, string>> siteUrls)
        {
            CurrentUserUnAuthorizedSiteUrls = siteUrls;
            // A null list and an empty list both hide the panel; a list of two pairs makes it
            // Visible.
            this.SiteUrlsVisbility = siteUrls != null && siteUrls.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            // EventAggregator and PopupTitle are inherited from DialogBase; OnLinkClick publishes
            // through this aggregator.
            EventAggregator = eventAggregator;
            PopupTitle = title;
            Message = msg;
            HyperLinkVisibility = linkVisibility;
            HyperLinkMessage = linkMsg;

            // Only a count of exactly zero gives the short message; for example, a count of 3
            // gives "Jobs for 3 site collections created successfully..." followed by the note
            // about reports.
            if (jobsCount == 0)
            {
                JobsWarningMessage = "No jobs created.";
            }
            else
            {
                JobsWarningMessage = $"Jobs for {jobsCount} site collections created successfully. " +
                    $"Reports will be available after the completion of the Job(s). You can manage your Job(s) at Governance Settings.";
            }
        }

        /// <summary>
        /// The other properties keep their defaults: the message and link text stay null, and
        /// HyperLinkVisibility is Visible because that is the zero value of the enum.
        /// </summary>
        public InformationDialogViewModel(string title)
        {
            PopupTitle = title;
            LicenseInfoVisbility = Visibility.Visible;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Navigation is published only when Module is Governance (what the governance job screens
        /// that open this dialog set), but the dialog closes in every case.
        /// </summary>
        public void OnLinkClick()
        {
            if (Module == MigrationModule.Governance)
            {
                EventAggregator.PublishOnUIThread(new NavigateToGovernanceSettings());
            }

            Close();
        }

        public void OpenUrl(string url)
        {
            // A null or empty url does nothing.
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    System.Diagnostics.Process.Start(url.Contains("https") ? url : "https://teams.microsoft.com");
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
