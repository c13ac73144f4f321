/*
 * Turns the choices made on earlier migration setup screens into a readable review before a Teams
 * migration is started or its settings are saved. The constructor stores the shared settings view
 * models and the navigation data. PrepareGeneralSettings then reads those view models, stamps a
 * channel label on each library item and appends one sentence per setting to GeneralSettingsMsgs,
 * which the view binds to. StartTeamMigratinAsync publishes a navigation message so the parent
 * moves on to the screen whose number was passed in. IsFromSettings only switches the action
 * button's caption.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreen
{
    /// <summary>
    /// Caliburn.Micro base class; each setter below raises a property-change notification so bound
    /// controls refresh when a value is replaced.
    /// </summary>
    public class ReviewScreenViewModel : PropertyChangedBase
    {
        #region Public Properties
        public List<TeamLibraryItem> LibraryAcionMsgs
        {

            get { return libraryAcionMsgs; } set { libraryAcionMsgs = value; NotifyOfPropertyChange(() => LibraryAcionMsgs); }

        }
        public List<TeamLibraryItem> ListAcionMsgs
        {

            get { return listAcionMsgs; } set { listAcionMsgs = value; NotifyOfPropertyChange(() => ListAcionMsgs); }

        }
        /// <summary>
        /// Adding to the list raises no change notification; only assigning a new list through this
        /// setter does.
        /// </summary>
        public List<string> GeneralSettingsMsgs { get { return generalSettingsMsgs; } set { generalSettingsMsgs = value; NotifyOfPropertyChange(() => GeneralSettingsMsgs); } }
        protected IEventAggregator EventAggregator { get; set; }

        public Guid ParentViewModelId { get; set; }
        /// <summary>
        /// Screen number sent in the navigation message when the user goes on, fixed at
        /// construction.
        /// </summary>
        private int _nextScreenNumber { get; set; }
        /// <summary>
        /// Starting caption; it matches the default false value of isFromSettings, so the button
        /// reads correctly before IsFromSettings is ever set.
        /// </summary>
        string btnName = "Start Migration";
        public string ReviewHeader { get { return reviewHeader; } set { reviewHeader = value; NotifyOfPropertyChange(() => ReviewHeader); } }
        public string ChannelName { get { return channelName; } set { channelName = value; NotifyOfPropertyChange(() => ChannelName); } }
        public bool IsNewTeamCreated { get { return isNewTeamCreated; } set { isNewTeamCreated = value; NotifyOfPropertyChange(() => IsNewTeamCreated); } }

        /// <summary>
        /// Setting this also sets BtnName, so the same review screen serves both the migration flow
        /// ("Start Migration") and the settings flow ("Save Settings").
        /// </summary>
        public bool IsFromSettings
        {
            get { return isFromSettings; }
            set
            {
                isFromSettings = value;
                if (value)
                {
                    BtnName = "Save Settings";
                }
                else
                {
                    BtnName = "Start Migration";
                }
                NotifyOfPropertyChange(() => IsFromSettings);

            }
        }

        public string BtnName
        {
            get { return btnName; }
            set
            {
                btnName = value;
                NotifyOfPropertyChange(() => BtnName);
            }
        }
        /// <summary>
        /// Set by PrepareGeneralSettings: Collapsed when the configuration holds list items and
        /// Visible when it holds none.
        /// </summary>
        public Visibility HasListsActions { get { return hasListsActions; } set { hasListsActions = value; NotifyOfPropertyChange(() => HasListsActions); } }
        public Visibility HasLibraryActions { get { return hasLibraryActions; } set { hasLibraryActions = value; NotifyOfPropertyChange(() => HasLibraryActions); } }
        #endregion

        #region Private Properties
        private List<TeamLibraryItem> libraryAcionMsgs;
        private List<TeamLibraryItem> listAcionMsgs;
        private List<string> generalSettingsMsgs;
        private GlobalSettingsViewModel _globalSettingsViewModel;
        private GeneralSettingsViewModel _generalSettingsViewModel;
        private ListLibraryConfigurationViewModel _listLibraryConfigurationViewModel;
        string reviewHeader;
        string channelName;
        bool isNewTeamCreated;
        bool isFromSettings = false;
        Visibility hasListsActions;
        Visibility hasLibraryActions;


        #endregion

        #region Constructor
        /// <summary>
        /// Keeps references to the caller's settings view models rather than copying values, so
        /// PrepareGeneralSettings reads whatever they hold at the time it runs.
        /// </summary>
        public ReviewScreenViewModel(IEventAggregator eventAggregator, Guid parentId, int nextScreenNumber,
            GlobalSettingsViewModel gobalSettingsViewModel, GeneralSettingsViewModel generalSettingsViewModel,
            bool isNewTeamCreated, ListLibraryConfigurationViewModel listLibraryConfigurationViewModel)
        {
            EventAggregator = eventAggregator;
            ParentViewModelId = parentId;
            _nextScreenNumber = nextScreenNumber;
            _globalSettingsViewModel = gobalSettingsViewModel;
            _generalSettingsViewModel = generalSettingsViewModel;
            // Created empty here so AddGenralMessage can append without a null check; the library
            // and list message lists are not set in this constructor.
            GeneralSettingsMsgs = new List<string>();
            _listLibraryConfigurationViewModel = listLibraryConfigurationViewModel;
            IsNewTeamCreated = isNewTeamCreated;
        }

        #endregion

        #region PublicMethods
        /// <summary>
        /// Fix for blocked mouse scroll due to nested ItemsControls.
        /// </summary>
        public void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the original event handled and re-raising a copy on the parent lets the
            // wheel event travel past an inner control that would otherwise consume it. The sender
            // must be a Control whose Parent is a UIElement.
            if (!e.Handled)
            {
                e.Handled = true;
                MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                // The copy is raised as the bubbling MouseWheelEvent so that an enclosing scroll
                // container handles it as ordinary wheel input.
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                eventArg.Source = sender;
                UIElement parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }
        /// <summary>
        /// Builds the quoted channel label for one library item. For an existing team, a non-empty
        /// ChannelName wins for every item: with ChannelName "General" the result is "'General'".
        /// Otherwise, and always for a newly created team, only an item migrated as a SharePoint
        /// library with a selected channel gets a label, such as "'Sales'" from that channel's
        /// DisplayName. Any other item gets an empty string.
        /// </summary>
        private string GetChannelName(TeamLibraryItem item)
        {
            if (!IsNewTeamCreated)
                return String.IsNullOrEmpty(ChannelName) ? item.SPObjectMigrateAs == SPObjectMigrateAs.AS_SHAREPOINT_LIBRARY && item.SelectedChannel != null ? "'" + item.SelectedChannel.DisplayName + "'" : string.Empty : "'" + ChannelName + "'";
            else
                return item.SPObjectMigrateAs == SPObjectMigrateAs.AS_SHAREPOINT_LIBRARY && item.SelectedChannel != null ? "'" + item.SelectedChannel.DisplayName + "'" : string.Empty;
        }
        /// <summary>
        /// Builds the summary messages for the selected migration settings.
        /// </summary>
        public void PrepareGeneralSettings()
        {
            // Both visibilities come from the item counts in the shared list/library
            // configuration: a count above zero collapses the element and a count of zero shows
            // it.
            HasLibraryActions = _listLibraryConfigurationViewModel.LibraryItems.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            HasListsActions = _listLibraryConfigurationViewModel.ListItems.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            // Writes the label onto the library items themselves. ChannelName and IsNewTeamCreated
            // must already hold their final values when this runs.
            foreach (var item in _listLibraryConfigurationViewModel.LibraryItems)
            {
                item.ChannelName = GetChannelName(item);
            }
            // Messages are appended in a fixed order, and each one ends in " and" so the list
            // reads as one running instruction. Only the final scheduling sentence ends with a
            // period. Nothing clears the list first, so a second call appends a second full set.
            if (!_generalSettingsViewModel.ListCopyOptions.IsListContent)
                AddGenralMessage("Migrate the lists and libraries without content like files, folders and items and");
            else
                AddGenralMessage("Copy list(s) with contents and");

            // The version-limit and preserve-number choices are combined into one of three
            // sentences; Versions is shown only when the limit is on.
            if (_generalSettingsViewModel.ListCopyOptions.IsLimitEnabled)
            {
                if (_generalSettingsViewModel.ListCopyOptions.CanPreserveVersionNumbers)
                    AddGenralMessage($"For items like files, folders and list items, copy top ‘{_generalSettingsViewModel.ListCopyOptions.Versions}’ latest versions only and preserve version numbers also and");
                else
                    AddGenralMessage($"For items like files, folders and list items, copy top ‘{_generalSettingsViewModel.ListCopyOptions.Versions}’ latest versions only and don’t preserve version numbers and");
            }
            else
                AddGenralMessage("Copy all item versions and");
            // With the date filter off, no message is added for it at all.
            if (_generalSettingsViewModel.ListCopyOptions.IsFilterByRangeEnabled)
            {
                // Only TimeStamps.Created reads "created"; every other filter type is reported as
                // "modified".
                var typeOfFilter = (
           _generalSettingsViewModel.ListCopyOptions.FilterByRangeType == TimeStamps.Created)
           ? "created"
           : "modified";
                // Each boundary is shown through its Date component and formatted with the current
                // culture inside the interpolated string.
                if (_generalSettingsViewModel.ListCopyOptions.CanIncludeMissingFolders)
                    AddGenralMessage($"Only migrate items such as files, folders and list items that are {typeOfFilter} between “{_generalSettingsViewModel.ListCopyOptions.FilterRangeStartDate.Date}” and “{_generalSettingsViewModel.ListCopyOptions.FilterRangeEndDate.Date}” and copy dependency folders and");
                else
                    AddGenralMessage($"Only migrate items such as files, folders and list items that are {typeOfFilter} between “{_generalSettingsViewModel.ListCopyOptions.FilterRangeStartDate.Date}” and “{_generalSettingsViewModel.ListCopyOptions.FilterRangeEndDate.Date}” and");
            }

            if (_generalSettingsViewModel.ListCopyOptions.IsWorkflow)
                AddGenralMessage("Migrate the workflows on all list and libraries and");
            else
                AddGenralMessage("Don’t migrate the workflows on all list and libraries and");
            if (_generalSettingsViewModel.ListCopyOptions.IsCustomPermissions)
                AddGenralMessage("Copy unique permissions, if any and");
            else
                AddGenralMessage("Don't apply copy unique permissions and");

            // A lookup-dependency line appears only when web parts are enabled and the location is
            // CURRENT_WEB or CUSTOM; any other location adds nothing.
            if (_generalSettingsViewModel.ListCopyOptions.IsWebParts)
            {
                if (_generalSettingsViewModel.ListCopyOptions.DependencyCopyLocation == DependencyCopyLocation.CURRENT_WEB)
                    AddGenralMessage("Copy all Lookup dependency lists to the current web ‘" + _generalSettingsViewModel.ListCopyOptions.CustomLocationUrl + "’ and");

                if (_generalSettingsViewModel.ListCopyOptions.DependencyCopyLocation == DependencyCopyLocation.CUSTOM)
                    AddGenralMessage("Copy all Lookup dependency lists to the location ‘" + _generalSettingsViewModel.TargetUrl + "’ and");
            }

            // When custom views and forms are on, the IsWebParts flag decides the wording, so the
            // review says whether the web parts on those views and forms are skipped.
            if (_generalSettingsViewModel.ListCopyOptions.IsCustomisedViewsAndForms)
            {
                if (_generalSettingsViewModel.ListCopyOptions.IsWebParts)
                    AddGenralMessage("Migrate the custom list views and forms, if any and");
                else
                    AddGenralMessage("Skip the web parts that exists on list views and forms from migration and");
            }

            else
                AddGenralMessage("Skip the custom list views and forms from migration and");
            // Exactly one ending is appended for the five known behaviours. A value outside them
            // leaves the sentence unfinished before " and" is added.
            var itemMessage = "If items such as files, folders and list items already exists at destination, ";
            if (_globalSettingsViewModel.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.SKIP)
            {
                itemMessage += "don’t re-migrate them";
            }
            if (_globalSettingsViewModel.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.REPLACE)
            {
                itemMessage += "copy and replace them";
            }
            if (_globalSettingsViewModel.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.IGNORE_UPDATE)
            {
                itemMessage += "only copy if source items are more recent than destination items";
            }
            if (_globalSettingsViewModel.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.COPY)
            {
                itemMessage += "keep both (Content Duplicates)";
            }
            if (_globalSettingsViewModel.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.FORCECOPY)
            {
                itemMessage += "force copy items like files, folders and list items without checking item exists behaviour (not recommended)";
            }
            AddGenralMessage(itemMessage + " and");
            // Any site-object behaviour other than MERGE is reported as skipping, and any warning
            // or error behaviour other than CONTINUE as stopping.
            AddGenralMessage("If Site Objects such as Teams, Channels , Lists and Libraries already exists in the destination, " + (_globalSettingsViewModel.SilentModeActionBehaviour.SiteObjectExistsBehaviour == SiteObjectExistsBehaviour.MERGE ? " Merge All and" : " Skip All and"));
            AddGenralMessage("If any warning occurred, " + (_globalSettingsViewModel.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.CONTINUE ? "ignore warnings" : "stop the migration") + " and");
            AddGenralMessage("If any error occurred, " + (_globalSettingsViewModel.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.CONTINUE ? "ignore errors" : "stop the migration") + " and");
            AddGenralMessage(_globalSettingsViewModel.IsTurboEnabled ? "Turbo mode activated and" : "Perform the migration with Normal mode and");

            // Scheduling wording depends on the interval. An interval not listed in the switch
            // adds no closing sentence.
            if (_globalSettingsViewModel.IsScheduledMigration)
            {
                switch (_globalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval)
                {
                    case ScheduleInterval.Immediately:
                        // With no parent job, "immediately" means the current local time, taken
                        // now rather than when the job runs.
                        if (_globalSettingsViewModel?.ScheduleJobConfiguration.ScheduleParent == null)
                        {
                            AddGenralMessage($"Run the migration on “{DateTime.Now}”.{GetJobName()}.");
                        }
                        else
                        {
                            // A parent job without a Title falls back to the plain time sentence
                            // without the job name. With a Title, the job is described as running
                            // after that parent completes.
                            AddGenralMessage(
                                _globalSettingsViewModel?.ScheduleJobConfiguration?.ScheduleParent?.Title == null
                            ? $"Run the migration on “{DateTime.Now}”."
                                : "Run this migration after the following migration job “" + _globalSettingsViewModel?.ScheduleJobConfiguration?.ScheduleParent?.Title + "” completed." + GetJobName() + ".");
                        }
                        break;
                    case ScheduleInterval.Hourly:
                        AddGenralMessage($"Run the migration every hour starting from “{_globalSettingsViewModel.ScheduleJobConfiguration.StartFrom}” and ending on “{_globalSettingsViewModel.ScheduleJobConfiguration.EndsOn}”.{GetJobName()}.");
                        break;
                    case ScheduleInterval.Daily:
                        AddGenralMessage($"Run the migration every day at “{_globalSettingsViewModel.ScheduleJobConfiguration.Daily.Time.ToString("hh\\:mm\\:ss")}” starting from “{_globalSettingsViewModel.ScheduleJobConfiguration.StartFrom}” and ending on “{_globalSettingsViewModel.ScheduleJobConfiguration.EndsOn}”.{GetJobName()}.");
                        break;
                    case ScheduleInterval.Weekly:
                        AddGenralMessage($"Run the migration every week on “{_globalSettingsViewModel.ScheduleJobConfiguration.Weekly.Day.ToString()}” at “{_globalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time}” starting from “{_globalSettingsViewModel.ScheduleJobConfiguration.StartFrom}” and ending on “{_globalSettingsViewModel.ScheduleJobConfiguration.EndsOn}”.{GetJobName()}.");
                        break;
                    case ScheduleInterval.Monthly:
                        // Only the day number of SchduleDate is used; for example, day 22 becomes
                        // "22nd".
                        AddGenralMessage($"Run migration on “{ToOrdinalDay(_globalSettingsViewModel.ScheduleJobConfiguration.Monthly.SchduleDate.Day)}” of every month at “{_globalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time}” starting from “{_globalSettingsViewModel.ScheduleJobConfiguration.StartFrom}” and ending on “{_globalSettingsViewModel.ScheduleJobConfiguration.EndsOn}”.{GetJobName()}.");
                        break;
                }
            }
            else
            {
                AddGenralMessage("Run the migration “immediately”.");
            }
        }
        /// <summary>
        /// Returns an empty string when no schedule name is set, so the sentences above end cleanly
        /// without a name clause.
        /// </summary>
        private string GetJobName()
        {
            return string.IsNullOrEmpty(_globalSettingsViewModel.ScheduleJobConfiguration.ScheduleName) ? string.Empty : " Your migration job name is “" + _globalSettingsViewModel.ScheduleJobConfiguration.ScheduleName + ".”.";
        }
        /// <summary>
        /// Maps a day of the month to its English ordinal. Only 1, 21 and 31 get "st", 2 and 22 get
        /// "nd", and 3 and 23 get "rd", so 11, 12 and 13 fall through to "th" ("11th", "12th",
        /// "13th"). Values outside 1–31 are also given "th".
        /// </summary>
        private string ToOrdinalDay(int day)
        {
            if (day == 1 || day == 21 || day == 31)
            {
                return String.Format("{0}st", day);
            }
            else if (day == 2 || day == 22)
            {
                return $"{day}nd";
            }
            else if (day == 3 || day == 23)
            {
                return $"{day}rd";
            }
            else
            {
                return $"{day}th";
            }
        }
        /// <summary>
        /// Appends in place to the list bound to the view; see the note on GeneralSettingsMsgs
        /// about notifications.
        /// </summary>
        private void AddGenralMessage(String msg)
        {
            GeneralSettingsMsgs.Add(msg);
        }

        /// <summary>
        ///  Navigates to the next screen. 
        /// </summary>
        public void StartTeamMigratinAsync()
        {
            // Publishes synchronously on the calling thread and carries ParentViewModelId, so only
            // the parent that owns this review screen should act on the message and move to
            // _nextScreenNumber.
            EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = _nextScreenNumber, ViewModelId = ParentViewModelId });
        }
        #endregion
    }
}
