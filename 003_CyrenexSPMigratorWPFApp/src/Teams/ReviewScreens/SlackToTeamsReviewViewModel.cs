/*
 * Builds the review screen for a Slack-to-Teams migration, turning the shared
 * SlackGlobalSettingsViewModel and the current MigrationConfig into readable summary lines.
 * PrepareGeneralSettings collects settings text into GeneralSettingsMsgs, and PrepareFilesInfo
 * lists per-file steps in ContentItemsInfo. The other properties (IsFromSettings,
 * IsSlackChatMigration, IsContetentMigration) change the button label, tab header and selected
 * tab. Flags such as IsSlackChatMigration, IsContentChannelMigration and Teams are read by
 * PrepareGeneralSettings, so they need to be set before it runs. StartTeamMigratinAsync moves on
 * by publishing a navigation message built from the screen number and parent id given to the
 * constructor.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Teams;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens
{
    public class SlackToTeamsReviewViewModel : BaseWidgetScreen
    {


   
        /// <summary>
        /// Backs GeneralSettingsMsgs; the constructor creates it empty and AddGenralMessage appends
        /// to it, so each PrepareGeneralSettings call adds a further full set of lines.
        /// </summary>
        private List<string> generalSettingsMsgs;

        public List<string> GeneralSettingsMsgs
        {
            get { return generalSettingsMsgs; }
            set { generalSettingsMsgs = value;
                this.NotifyOfPropertyChange(() => this.GeneralSettingsMsgs);
            }
        }
        private bool isContetentMigration = false;

        public bool IsContetentMigration
        {
            get { return isContetentMigration; }
            set {
                isContetentMigration = value;
                NotifyOfPropertyChange(() => IsContetentMigration);
            }
        }
        /// <summary>
        /// Backs ContentItemsInfo; PrepareFilesInfo replaces the whole collection rather than
        /// adding to it.
        /// </summary>
        BindableCollection<string> contentInfo = new BindableCollection<string>();
        private int selectedIndex;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value;
                NotifyOfPropertyChange(() => SelectedIndex);
            }
        }

        string btnName = "Start Migration";
        private SlackGlobalSettingsViewModel _globalSettingsViewModel;
        private Visibility hasTeams;

        public Visibility HasTeams
        {
            get { return hasTeams; }
            set { hasTeams = value;
                NotifyOfPropertyChange(nameof(HasTeams));
            }
        }
        private BindableCollection<TeamResourceViewModel> teams;

        public BindableCollection<TeamResourceViewModel> Teams
        {
            get { return this.teams; }
            set
            { this.teams = value;
                this.NotifyOfPropertyChange(() => this.Teams);
            }
        }

        public bool IsContentChannelMigration { get; set; }
        public bool MigrateWorkSpaceAsTeam { get; set; }
        public List<ChannelResource> ChannelResources { get; set; }

        public BindableCollection<string> ContentItemsInfo
        {
            get { return contentInfo; }
            set
            {
                contentInfo = value;
                NotifyOfPropertyChange(() => ContentItemsInfo);
            }
        }
        private bool isFromSettings;

        public bool IsFromSettings
        {
            get { return isFromSettings; }
            set
            {
                isFromSettings = value;
                // Keeps the action button label in step with the mode: true gives "Save Settings",
                // false gives "Start Migration".
                BtnName = value ? "Save Settings" : "Start Migration";
                NotifyOfPropertyChange(() => IsFromSettings);
            }
        }


        public string BtnName
        {
            get { return btnName; }
            set { btnName = value;
                NotifyOfPropertyChange(() => BtnName);
            }
        }
        bool isSlackChatMigration = false;
        public bool IsSlackChatMigration {
            get { return isSlackChatMigration; }
            set { 
                isSlackChatMigration=value;
                // Only a true value touches the header; setting false later leaves "Chats" in
                // place rather than going back to "Teams".
                if (value) { 
                    TabHeader= "Chats";
                }
                NotifyOfPropertyChange(nameof(IsSlackChatMigration));
            }
        }
        string tabHeader = "Teams";
        public string TabHeader {
            get { return tabHeader; }
            set { 
                tabHeader=value;
                NotifyOfPropertyChange(nameof(TabHeader));
            }
        }

        private List<string> chatConfigurationSummary;
        public List<string> ChatConfigurationsSummary
        {
            get { return chatConfigurationSummary; }
            set
            {
                chatConfigurationSummary = value;
                NotifyOfPropertyChange(() => ChatConfigurationsSummary);
            }
        }

        public SlackToTeamsReviewViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, Guid parentId, 
            int nextScreenNumber, SlackGlobalSettingsViewModel globalSettingsViewModel,
            bool isContetentMigration = false)
          : base(eventAggregator, migrationBaseFactory, parentId)
        {
            IsContetentMigration = isContetentMigration;
            // Chooses the opening tab: index 1 for a content migration, index 0 otherwise.
            SelectedIndex = isContetentMigration ? 1: 0;
            EventAggregator = eventAggregator;
            ParentViewModelId = parentId;
            NextScreenNumber = nextScreenNumber;
            _globalSettingsViewModel = globalSettingsViewModel;
            GeneralSettingsMsgs = new List<string>();
        }

        /// <summary>
        /// Marks the wheel event handled and raises a new MouseWheelEvent with the same device,
        /// timestamp and delta on the sender's parent. This lets the wheel scroll an outer
        /// container instead of the inner control. The sender is expected to be a Control whose
        /// Parent is a UIElement.
        /// </summary>
        public void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }

        public void PrepareGeneralSettings()
        {
            if (MigrationConfig.MigrationModule!= MigrationModule.Jira)
            {
                if (!IsContetentMigration)
                {
                    if (IsSlackChatMigration)
                    {
                        HasTeams = Visibility.Collapsed;
                    }
                    // Teams?.Count > 0 is false when Teams is null, so both a null and an empty
                    // list make this Visible; any team makes it Collapsed.
                    HasTeams = (Teams?.Count > 0) ? Visibility.Collapsed : Visibility.Visible;
                }
            }


            // The prefix gets the ending that matches the copy behaviour. AlwaysCopyItem replaces
            // the whole sentence. If no listed value matches, the prefix stays as it is.
            string silentMessage = "If the file already exists at destination, ";
            if (_globalSettingsViewModel.ContentMigrationTemplateMessage.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.SkipItem)
                silentMessage += "skip the item migration";

            if (_globalSettingsViewModel.ContentMigrationTemplateMessage.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.ReplaceItem)
                silentMessage += "copy and replace them";

            if (_globalSettingsViewModel.ContentMigrationTemplateMessage.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.IfNewerVersion)
                silentMessage += "copy the item only if it is more recent than the destination item";

            if (_globalSettingsViewModel.ContentMigrationTemplateMessage.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.DuplicateItem)
                silentMessage += "duplicate the item in the destination (Keep both items)";

            if (_globalSettingsViewModel.ContentMigrationTemplateMessage.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.AlwaysCopyItem)
                silentMessage = "Copy Files without checking the item existance in the destination";

            // The second argument adds a trailing ";" for every module except ClickUp.
            AddGenralMessage(silentMessage,MigrationConfig.MigrationModule!=MigrationModule.ClickUp);

            if (_globalSettingsViewModel.ImportCopyOptionsMessage.CanAllowSpecialChars)
                AddGenralMessage("If any file name contains unsupported characters, they will be replaced with the following character " + _globalSettingsViewModel.ImportCopyOptionsMessage.ReplaceWith, false);

            // The "already exists" line is shown only outside Jira and ClickUp. A full migration
            // names all object kinds, while a content migration mentions channels only when
            // IsContentChannelMigration is set.
            if (MigrationConfig.MigrationModule != MigrationModule.Jira && MigrationConfig.MigrationModule != MigrationModule.ClickUp)
            {
                if (!IsContetentMigration)
                    AddGenralMessage("If Team, Channel, Site, List or Library already exists at the destination, " +
                        (_globalSettingsViewModel.ContentMigrationTemplateMessage.SilentModeActionBehaviour.SiteObjectExistsBehaviour == SiteObjectExistsBehaviour.MergeSourceWithDestination ? " merge the source object with the respective destination object" : " skip the object migration"), false);
                else if (IsContentChannelMigration)
                    AddGenralMessage("If Channel already exists at the destination, " +
                       (_globalSettingsViewModel.ContentMigrationTemplateMessage.SilentModeActionBehaviour.SiteObjectExistsBehaviour == SiteObjectExistsBehaviour.MergeSourceWithDestination ? " merge the source channel with the respective destination channel" : " skip the channel migration"),false);

            }

            AddGenralMessage("If any warning occurs during the migration, " +
                    (_globalSettingsViewModel.ContentMigrationTemplateMessage.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.Ignore ? "ignore the warning and continue migration" : "stop the migration") + " " ,MigrationConfig.MigrationModule != MigrationModule.ClickUp);

            AddGenralMessage("If any error occurs during the migration, " +
                    (_globalSettingsViewModel.ContentMigrationTemplateMessage.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.Ignore ? "ignore the error and continue migration" : "stop the migration") + " ",MigrationConfig.MigrationModule != MigrationModule.ClickUp);

            AddGenralMessage(_globalSettingsViewModel.ContentMigrationTemplateMessage.IsTurboEnabled ? "Run the migration in Turbo mode" : "Run the migration in Normal mode", MigrationConfig.MigrationModule != MigrationModule.ClickUp);

            AddGenralMessage(_globalSettingsViewModel.CanShowMigratedFromMsg ? "Show 'This conversation migrated' message" : "Don't Show 'This conversation migrated' message", MigrationConfig.MigrationModule != MigrationModule.ClickUp);


            // Each scheduled interval adds exactly one line, with the job name from GetJobName at
            // the end of each line except the plain "Run the migration now;".
            if (_globalSettingsViewModel.IsScheduledMigration)
            {
                switch (_globalSettingsViewModel.ScheduleJobConfiguration.SelectedInterval)
                {
                    case ScheduleInterval.RunNow:
                        // With no ScheduleParent the job runs at once. A parent whose Title is set
                        // and is not "Select" makes this a chained job. Otherwise the text shows
                        // the later of now and ScheduledDate, so a past date shows the current
                        // time instead.
                        if (_globalSettingsViewModel?.ScheduleJobConfiguration.ScheduleParent == null)
                            AddGenralMessage("Run the migration now;", false);
                        else
                            AddGenralMessage(_globalSettingsViewModel?.ScheduleJobConfiguration?.ScheduleParent?.Title != null && _globalSettingsViewModel?.ScheduleJobConfiguration?.ScheduleParent?.Title != "Select" ?
                                $"Run this migration after the following migration job “{_globalSettingsViewModel?.ScheduleJobConfiguration?.ScheduleParent?.Title}” completed." +
                                $"{GetJobName()}" : $"Run the migration on “{(DateTime.Now.CompareTo(_globalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate) < 0 ? _globalSettingsViewModel.ScheduleJobConfiguration.ScheduledDate : DateTime.Now)}”.", false);
                        break;
                    case ScheduleInterval.Hourly:
                        AddGenralMessage(string.Format("Run the migration every hour starting from “{0}” and ending on “{1}”.{2}", _globalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                           _globalSettingsViewModel.ScheduleJobConfiguration.EndsOn, GetJobName()), false);
                        break;
                    case ScheduleInterval.Daily:
                        AddGenralMessage(string.Format("Run the migration every day at “{0}” starting from “{1}” and ending on “{2}”.{3}", _globalSettingsViewModel.ScheduleJobConfiguration.Daily.Time.ToString(@"hh\:mm\:ss"), _globalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                            _globalSettingsViewModel.ScheduleJobConfiguration.EndsOn, GetJobName()), false);
                        break;
                    case ScheduleInterval.Weekly:
                        AddGenralMessage(string.Format("Run the migration every week on “{0}” at “{1}” starting from “{2}” and ending on “{3}”.{4}", _globalSettingsViewModel.ScheduleJobConfiguration.Weekly.Day.ToString(), _globalSettingsViewModel.ScheduleJobConfiguration.Weekly.Time, _globalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                            _globalSettingsViewModel.ScheduleJobConfiguration.EndsOn, GetJobName()), false);
                        break;
                    case ScheduleInterval.Monthly:
                        // Only the day number of SchduleDate is used, given as an ordinal, for
                        // example 3 becomes "3rd".
                        AddGenralMessage(string.Format("Run the migration on “{0}” of every month at “{1}” starting from “{2}” and ending on “{3}”.{4}", ToOrdinalDay(_globalSettingsViewModel.ScheduleJobConfiguration.Monthly.SchduleDate.Day), _globalSettingsViewModel.ScheduleJobConfiguration.Monthly.Time, _globalSettingsViewModel.ScheduleJobConfiguration.StartFrom,
                            _globalSettingsViewModel.ScheduleJobConfiguration.EndsOn, GetJobName()), false);
                        break;
                }
            }
            else if (!IsContetentMigration)
                AddGenralMessage("Run the migration now.", false);

        }
        /// <summary>
        /// Picks the English ordinal suffix from fixed day lists. 1, 21 and 31 take "st", 2 and 22
        /// take "nd", 3 and 23 take "rd", and all other values, including 11, 12 and 13, take "th".
        /// For example, 22 gives "22nd" and 12 gives "12th".
        /// </summary>
        private string ToOrdinalDay(int day)
        {
            if (new[] { 1, 21, 31 }.Contains(day))
                return $"{day}st";
            else if (new[] { 2, 22 }.Contains(day))
                return $"{day}nd";
            else if (new[] { 3, 23 }.Contains(day))
                return $"{day}rd";
            else
                return $"{day}th";
        }
        /// <summary>
        /// Returns an empty string when ScheduleName is null or empty. Otherwise it returns a
        /// sentence that starts with a space, so it can be joined straight onto the end of a
        /// schedule line.
        /// </summary>
        string GetJobName()
        {
            return string.IsNullOrEmpty(_globalSettingsViewModel.ScheduleJobConfiguration.ScheduleName) ? string.Empty : $" Your migration job name is “{_globalSettingsViewModel.ScheduleJobConfiguration.ScheduleName}.”.";
        }
        /// <summary>
        /// With canAppendAnd false (the default) the text is stored as given. With true a ";" is
        /// added, for example "Run the migration in Turbo mode;".
        /// </summary>
        private void AddGenralMessage(string msg,bool canAppendAnd=false)
        {
            GeneralSettingsMsgs.Add(msg + (canAppendAnd ? ";" : ""));
        }

        /// <summary>
        /// Produces one line per file name, in the given order, using both channel names in each
        /// line. It replaces ContentItemsInfo, so earlier file lines are dropped, and files must
        /// not be null.
        /// </summary>
        public void PrepareFilesInfo(List<string> files,string srcChannelName,string destChannelName)
        {
            ContentItemsInfo = new BindableCollection<string>(files.Select(s => $"Migrate the \"{s}\" file from the source channel “{srcChannelName}” to the destination channel “{destChannelName}”."));
        }

        /// <summary>
        /// Despite the name, this runs synchronously: it publishes a NavigationMessage on the
        /// current thread, asking the parent identified by ParentViewModelId to show screen
        /// NextScreenNumber.
        /// </summary>
        public void StartTeamMigratinAsync()
        {
            EventAggregator.PublishOnCurrentThread(new WPF.App.Messages.NavigationMessage() { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
        }

    }
}
