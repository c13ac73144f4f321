/*
 * View model for the site copy options dialog, holding a ListCopyOption and a
 * SilentModeActionBehaviour that the view binds to. Each property setter raises a Caliburn change
 * notification, and some setters also change other state. The constructor subscribes to the event
 * aggregator and fills in default options. Copy checks that the title and web URL name are filled
 * in for the current mode, then calls ProceedCopy. ProceedCopy either sends a
 * CopySiteCollectionTemplateMessage tagged with ParentViewModelId or shows the error indicators.
 * Any exception in Copy is published back to the parent view model and logged.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cyrenex.SPMigrator.WPF.App.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.SiteCopyOptionsDialog
{
    public class SiteCopyOptionsDialogViewModel : DialogBase
    {
        /// <summary>
        /// All copy settings edited in the dialog; Copy checks Title and SourceWebUrlName on it,
        /// and ProceedCopy packs it into the outgoing template.
        /// </summary>
        private ListCopyOption listCopyOption;
        private SilentModeActionBehaviour silentModeActionBehaviour;

        private bool isMultipleList;
        private bool isMultipleWeb;
        private bool isListCopy;
        private bool isWeb;

        private Visibility webHeaderVisibility;
        private Visibility odbWebHeaderVisibility;
        private Visibility listHeaderVisibility;
        /// <summary>
        /// Site collection path choices; the constructor also uses this list to pick the default
        /// SiteCollectionUrlPrefix.
        /// </summary>
        private List<SiteCollectionPath> siteCollectionPrefixes;
        private List<string> quotaTemplates;
        private Visibility titleErrorVisibility;

        private bool isTurboEnabled;
        private Visibility turboModeMsgVisibility;
        private bool isMysite;
        private Visibility urlNameErrorVisibilityForODB;
        private ScheduleConfigurationViewModel scheduleJobConfiguration;
        private bool isScheduledMigration;
        private string buttonText;

        public ListCopyOption ListCopyOption
        {
            get
            {
                return listCopyOption;
            }
            set
            {
                listCopyOption = value;
                NotifyOfPropertyChange(() => ListCopyOption);
            }
        }

        public SilentModeActionBehaviour SilentModeActionBehaviour
        {
            get
            {
                return silentModeActionBehaviour;
            }
            set
            {
                silentModeActionBehaviour = value;
                NotifyOfPropertyChange(() => SilentModeActionBehaviour);
            }
        }

        public bool IsMultipleList
        {
            get
            {
                return isMultipleList;
            }
            set
            {
                isMultipleList = value;
                NotifyOfPropertyChange(() => IsMultipleList);
            }
        }

        public bool IsMultipleWeb
        {
            get
            {
                return isMultipleWeb;
            }
            set
            {
                isMultipleWeb = value;
                NotifyOfPropertyChange(() => IsMultipleWeb);
            }
        }

        public bool IsListCopy
        {
            get
            {
                return isListCopy;
            }
            set
            {
                isListCopy = value;
                NotifyOfPropertyChange(() => IsListCopy);
            }
        }

        public bool IsWeb
        {
            get
            {
                return isWeb;
            }
            set
            {
                isWeb = value;
                NotifyOfPropertyChange(() => IsWeb);
            }
        }

        public Visibility WebHeaderVisibillity
        {
            get
            {
                return webHeaderVisibility;
            }
            set
            {
                webHeaderVisibility = value;
                NotifyOfPropertyChange(() => WebHeaderVisibillity);
            }
        }

        public Visibility ODBWebHeaderVisibility
        {
            get
            {
                return odbWebHeaderVisibility;
            }
            set
            {
                odbWebHeaderVisibility = value;
                NotifyOfPropertyChange(() => ODBWebHeaderVisibility);
            }
        }

        public Visibility ListHeaderVisibility
        {
            get
            {
                return listHeaderVisibility;
            }
            set
            {
                listHeaderVisibility = value;
                NotifyOfPropertyChange(() => ListHeaderVisibility);
            }
        }

        public List<SiteCollectionPath> SiteCollectionPrefixes
        {
            get
            {
                return siteCollectionPrefixes;
            }
            set
            {
                siteCollectionPrefixes = value;
                NotifyOfPropertyChange(() => SiteCollectionPrefixes);
            }
        }

        public List<string> QuotaTemplates
        {
            get
            {
                return quotaTemplates;
            }
            set
            {
                quotaTemplates = value;
                NotifyOfPropertyChange(() => QuotaTemplates);
            }
        }

        public Visibility TitleErrorVisibility
        {
            get
            {
                return titleErrorVisibility;
            }
            set
            {
                titleErrorVisibility = value;
                NotifyOfPropertyChange(() => TitleErrorVisibility);
            }
        }

        public string PreserveItemUniquePermissionsTooltip { get; set; } = Constant.PreserveItemUniquePermissionsTooltipMsg;

        public bool ShowTurboButton { get; set; }
        /// <summary>
        /// Turbo mode is refused under a trial licence.
        /// </summary>
        public bool IsTurboEnabled
        {
            get
            {
                return isTurboEnabled;
            }
            set
            {
                isTurboEnabled = value;
                // Setting true on a trial stores false and shows the turbo message; the
                // notification below still fires, so a bound toggle switches back off. Setting
                // false never hides the message again.
                if (value && MigratorClientContext.Current.LicenseInfo.IsTrial)
                {
                    isTurboEnabled = false;
                    TurboModeMsgVisibility = Visibility.Visible;
                }
                NotifyOfPropertyChange(() => IsTurboEnabled);
            }
        }

        public Visibility TurboModeMsgVisibility
        {
            get
            {
                return turboModeMsgVisibility;
            }
            set
            {
                turboModeMsgVisibility = value;
                NotifyOfPropertyChange(() => TurboModeMsgVisibility);
            }
        }

        public bool IsMySite
        {
            get
            {
                return isMysite;
            }
            set
            {
                isMysite = value;
                NotifyOfPropertyChange(() => IsMySite);
            }
        }

        /// <summary>
        /// When true, Copy skips the title and URL-name checks, except in the ODB subsite case,
        /// which always requires both.
        /// </summary>
        public bool CanProceedCopyForMysites { get; set; } = false;

        public Visibility UrlNameErrorVisibilityForODB
        {
            get
            {
                return urlNameErrorVisibilityForODB;
            }
            set
            {
                urlNameErrorVisibilityForODB = value;
                NotifyOfPropertyChange(() => UrlNameErrorVisibilityForODB);
            }
        }

        public ScheduleConfigurationViewModel ScheduleJobConfiguration
        {
            get
            {
                return scheduleJobConfiguration;
            }
            set
            {
                scheduleJobConfiguration = value;
                NotifyOfPropertyChange(() => ScheduleJobConfiguration);
            }
        }

        /// <summary>
        /// Switching modes relabels the action button and reloads the scheduled items list.
        /// </summary>
        public bool IsScheduledMigration
        {
            get
            {
                return isScheduledMigration;
            }
            set
            {
                isScheduledMigration = value;
                ButtonText = value ? "SCHEDULE" : "COPY";
                NotifyOfPropertyChange(() => IsScheduledMigration);
                // The load runs on the thread pool and is not awaited, so the setter returns
                // before items arrive; ScheduleJobConfiguration must already be set, which the
                // constructor does.
                System.Threading.Tasks.Task.Run(() => ScheduleJobConfiguration.GetScheduledItemsAsync());
            }
        }

        public string ButtonText
        {
            get
            {
                return buttonText;
            }
            set
            {
                buttonText = value;
                NotifyOfPropertyChange(() => ButtonText);
            }
        }

        /// <summary>
        /// IsBusy brackets the setup, so the dialog shows as busy until every default is in place.
        /// </summary>
        public SiteCopyOptionsDialogViewModel(IEventAggregator eventAggregator, System.Guid parentViewModelId, List<SiteCollectionPath> siteCollectionPrefixes, List<string> siteQuotaTemplates)
        {
            IsBusy = true;
            ButtonText = "COPY";
            EventAggregator = eventAggregator;
            EventAggregator.Subscribe(this);
            ParentViewModelId = parentViewModelId;
            SiteCollectionPrefixes = siteCollectionPrefixes;
            QuotaTemplates = siteQuotaTemplates;

            // Hidden keeps the error indicators' layout space reserved; ProceedCopy later switches
            // them between Visible and Collapsed.
            TitleErrorVisibility = UrlNameErrorVisibilityForODB = ODBWebHeaderVisibility = Visibility.Hidden;

            // Defaults turn on most copy parts. For the URL prefix: with prefixes [A, B, C] the
            // second one, B, is chosen; with [A] it is A; an empty or null list gives null,
            // because null > 1 is false and ?.FirstOrDefault() yields null.
            ListCopyOption = new ListCopyOption
            {
                Title = string.Empty,
                IsSingleList = false,
                IsListContent = true,
                IsLimitEnabled = false,
                Versions = 0,
                UrlNameErrorVisibility = Visibility.Hidden,
                IsWorkflow = false,
                IsCustomPermissions = true,
                CanCopyViews = true,
                CanCopyForms = true,
                CanCopyColumnsAndContentTypes = true,
                CanMigrateListAndLibraries = true,
                IsActivateFeature = true,
                CanPreserveItemUniquePermissions = true,
                IsSiteNavigationAndQuickLaunch = true,
                IsSubsites = true,
                IsWebParts = true,
                IsProfileContent = true,
                DependencyCopyLocation = DependencyCopyLocation.SameWeb,
                WebDependencyLocation = DependencyWebCopyLocation.Subsite,
                CustomLocationUrl = string.Empty,
                FilterRangeStartDate = System.DateTime.Now,
                FilterRangeEndDate = System.DateTime.Now,
                SiteCollectionUrlPrefix = SiteCollectionPrefixes?.Count > 1 ? SiteCollectionPrefixes[1] :  SiteCollectionPrefixes?.FirstOrDefault(),
                CanIncludeMissingFolders = true
            };

            // Created before IsScheduledMigration can be set, since that setter calls into it.
            ScheduleJobConfiguration = new ScheduleConfigurationViewModel();
            SilentModeActionBehaviour = new SilentModeActionBehaviour();

            // The dialog opens in single list copy mode, with web, multiple-web and multiple-list
            // modes off.
            IsListCopy = true;
            IsWeb = IsMultipleWeb = IsMultipleList = false;
            TurboModeMsgVisibility = Visibility.Collapsed;
            IsBusy = false;
        }

        public void Copy()
        {
            try
            {
                // A scheduled time already passed shows the schedule box's overdue message instead.
                if (IsScheduledMigration && !ScheduleJobConfiguration.IsValidDate())
                    return;
                // Starts false, so every check below must pass explicitly for the copy to go
                // ahead.
                bool canProceed = false;

                // Outside MySite mode a non-blank title is needed, plus a non-blank web URL name
                // when that field is shown.
                if (!CanProceedCopyForMysites)
                {
                    if (!string.IsNullOrWhiteSpace(ListCopyOption.Title))
                    {
                        if (!ListCopyOption.ShowSourceWebUrlName)
                        {   // Copying Site contennt without web name
                            // The name field is hidden, so any leftover value is cleared before it
                            // reaches the template.
                            ListCopyOption.SourceWebUrlName = string.Empty;
                            canProceed = true;
                        }
                        else if (!string.IsNullOrWhiteSpace(ListCopyOption.SourceWebUrlName))
                        {   // Both Site title and web name has entered
                            canProceed = true;
                        }
                    }
                }
                // This is for ODB
                if (ODBWebHeaderVisibility == Visibility.Visible && ListCopyOption.WebDependencyLocation == DependencyWebCopyLocation.Subsite)
                {
                    canProceed = !string.IsNullOrEmpty(ListCopyOption.Title) && !string.IsNullOrEmpty(ListCopyOption.SourceWebUrlName);
                }
                else
                {
                    // A copy of several sites (IsMultipleList) is given no title.
                    canProceed = canProceed || CanProceedCopyForMysites || IsMultipleList;
                }
                // Passing false does not close the dialog; ProceedCopy only shows the error
                // indicators.
                ProceedCopy(canProceed);
            }
            catch (System.Exception exception)
            {
                // The exception is routed to the parent by its id, so the dialog does not show it
                // itself, and it is then logged.
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = ParentViewModelId, Exception = exception, ExceptionMsg = exception.Message });
                MigrationConfig.Logger.LogException(exception);
            }
        }

        /// <summary>
        /// The parameter defaults to true, so a call with no argument proceeds without any checks.
        /// </summary>
        private void ProceedCopy(bool canProceed = true)
        {
            if (canProceed)
            {
                // Subsite placement is kept as a flag on the options, alongside the location enum.
                ListCopyOption.IsCopyAsSubsite = ListCopyOption.WebDependencyLocation == DependencyWebCopyLocation.Subsite;
                // Copies the view model's flag, which the IsTurboEnabled setter has already forced
                // off on trial licences.
                ListCopyOption.IsTurboEnabled = IsTurboEnabled;
                // The template pairs the silent-mode behaviour with the edited options, and
                // ParentViewModelId tells the receiver which view model sent it.
                var messageObject = new CopySiteCollectionTemplateMessage
                {
                    ViewModelId = ParentViewModelId,
                    SKMigrationTemplate = new SKMigrationTemplate(SilentModeActionBehaviour, ListCopyOption)
                };
                // The message goes to the Proceed method inherited from DialogBase.
                Proceed(messageObject);
            }
            else
            {
                // Each indicator is worked out on its own, so a filled field clears its own error
                // even when another field still blocks the copy.
                TitleErrorVisibility = string.IsNullOrWhiteSpace(ListCopyOption.Title) ? Visibility.Visible : Visibility.Collapsed;
                // The same blank check drives both the ODB indicator and the one held on
                // ListCopyOption, so the two always match after a failed attempt.
                UrlNameErrorVisibilityForODB = string.IsNullOrWhiteSpace(ListCopyOption.SourceWebUrlName) ? Visibility.Visible : Visibility.Collapsed;
                ListCopyOption.UrlNameErrorVisibility = string.IsNullOrWhiteSpace(ListCopyOption.SourceWebUrlName) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
