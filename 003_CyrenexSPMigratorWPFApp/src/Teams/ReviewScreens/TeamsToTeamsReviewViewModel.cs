using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens
{
    /// <summary>
    /// Review step of the Teams to Teams wizards (teams, or a channel's content) and of their
    /// scheduled settings screens: the teams and what each becomes, the content lines, and the
    /// summary of the global settings. Its button moves the wizard to the next screen.
    /// </summary>
    public class TeamsToTeamsReviewViewModel : BaseWidgetScreen
    {
        private readonly GlobalSettingsViewModel _globalSettingsViewModel;
        private List<string> generalSettingsMsgs;
        private BindableCollection<TeamResourceViewModel> teams;
        private BindableCollection<string> contentItemsInfo = new BindableCollection<string>();
        private bool isContentMigration;
        private bool isFromSettings;
        private string btnName = "Start Migration";
        private Visibility hasTeams = Visibility.Visible;
        private int selectedIndex;

        public List<string> GeneralSettingsMsgs
        {
            get => generalSettingsMsgs;
            set { generalSettingsMsgs = value; NotifyOfPropertyChange(() => GeneralSettingsMsgs); }
        }

        /// <summary>The teams configured for the migration (a teams migration only).</summary>
        public BindableCollection<TeamResourceViewModel> Teams
        {
            get => teams;
            set { teams = value; NotifyOfPropertyChange(() => Teams); }
        }

        /// <summary>One line for each channel or file the content migration copies.</summary>
        public BindableCollection<string> ContentItemsInfo
        {
            get => contentItemsInfo;
            set { contentItemsInfo = value; NotifyOfPropertyChange(() => ContentItemsInfo); }
        }

        /// <summary>Visible when there is no team to show (the empty placeholder).</summary>
        public Visibility HasTeams
        {
            get => hasTeams;
            set { hasTeams = value; NotifyOfPropertyChange(() => HasTeams); }
        }

        public bool IsContentMigration
        {
            get => isContentMigration;
            set { isContentMigration = value; NotifyOfPropertyChange(() => IsContentMigration); }
        }

        /// <summary>A content migration of whole channels (rather than files and folders).</summary>
        public bool IsContentChannelMigration { get; set; }

        /// <summary>The teams tab (0) or the content tab (1).</summary>
        public int SelectedIndex
        {
            get => selectedIndex;
            set { selectedIndex = value; NotifyOfPropertyChange(() => SelectedIndex); }
        }

        /// <summary>Switches the button caption as well.</summary>
        public bool IsFromSettings
        {
            get => isFromSettings;
            set
            {
                isFromSettings = value;
                BtnName = value ? "Save Settings" : "Start Migration";
                NotifyOfPropertyChange(() => IsFromSettings);
            }
        }

        public string BtnName
        {
            get => btnName;
            set { btnName = value; NotifyOfPropertyChange(() => BtnName); }
        }

        public TeamsToTeamsReviewViewModel(IEventAggregator eventAggregator, Guid parentId, int nextScreenNumber,
            GlobalSettingsViewModel globalSettingsViewModel, bool isContentMigration)
            : base(eventAggregator, null, parentId)
        {
            NextScreenNumber = nextScreenNumber;
            _globalSettingsViewModel = globalSettingsViewModel;
            IsContentMigration = isContentMigration;
            SelectedIndex = isContentMigration ? 1 : 0;
            GeneralSettingsMsgs = new List<string>();
        }

        /// <summary>
        /// One line for each picked row (its name, and its FSObjType: "1" for a folder): from which
        /// source channel to which destination channel the file or folder is copied.
        /// </summary>
        public void PrepareFilesInfo(List<KeyValuePair<string, string>> files, string srcChannelName, string destChannelName)
        {
            ContentItemsInfo = new BindableCollection<string>(files.Select(s => $"Migrate the \"{s.Key}\" {(s.Value == "1" ? "folder" : "file")} from the source channel “{srcChannelName}” to the destination channel “{destChannelName}”."));
        }

        /// <summary>
        /// Builds the summary of the global settings (existing items and objects, warnings,
        /// errors, mode, schedule). The lines are rebuilt on every call.
        /// </summary>
        public void PrepareGeneralSettings()
        {
            var messages = new List<string>();
            var behaviour = _globalSettingsViewModel.SilentModeActionBehaviour ?? new SilentModeActionBehaviour();
            if (!IsContentMigration)
                HasTeams = Teams?.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

            string itemMessage = "If the file already exists at destination, ";
            switch (behaviour.ItemExisitsCopyBehaviour)
            {
                case ItemExistsCopyBehaviour.SkipItem: itemMessage += "skip the item migration"; break;
                case ItemExistsCopyBehaviour.ReplaceItem: itemMessage += "copy and replace them"; break;
                case ItemExistsCopyBehaviour.IfNewerVersion: itemMessage += "copy the item only if it is more recent than the destination item"; break;
                case ItemExistsCopyBehaviour.DuplicateItem: itemMessage += "duplicate the item in the destination (Keep both items)"; break;
                case ItemExistsCopyBehaviour.AlwaysCopyItem: itemMessage = "Copy Files without checking the item existance in the destination"; break;
            }
            messages.Add(itemMessage + ";");

            // The run always moves into a team or channel of the same name that exists already.
            if (!IsContentMigration)
                messages.Add("If Team or Channel already exists at the destination, merge the source object with the respective destination object;");
            else if (IsContentChannelMigration)
                messages.Add("If Channel already exists at the destination, merge the source channel with the respective destination channel;");

            messages.Add("If any warning occurs during the migration, " + (behaviour.WarningBehaviour == WarningBehaviour.Ignore ? "ignore the warning and continue migration" : "stop the migration") + ";");
            messages.Add("If any error occurs during the migration, " + (behaviour.ErrorBehaviour == ErrorBehaviour.Ignore ? "ignore the error and continue migration" : "stop the migration") + ";");
            messages.Add(_globalSettingsViewModel.IsTurboEnabled ? "Run the migration in Turbo mode;" : "Run the migration in Normal mode;");
            if (!IsContentMigration)
                messages.Add(_globalSettingsViewModel.CanShowMigratedFromMsg ? "Show 'This conversation migrated' message;" : "Don't Show 'This conversation migrated' message;");

            var schedule = _globalSettingsViewModel.ScheduleJobConfiguration;
            if (_globalSettingsViewModel.IsScheduledMigration && schedule != null)
            {
                string jobName = string.IsNullOrEmpty(schedule.ScheduleName) ? string.Empty : $" Your migration job name is “{schedule.ScheduleName}.”.";
                switch (schedule.SelectedInterval)
                {
                    case ScheduleInterval.RunNow:
                        messages.Add(schedule.ScheduleParent == null
                            ? "Run the migration now."
                            : $"Run this migration after the following migration job “{schedule.ScheduleParent.Title}” completed.{jobName}");
                        break;
                    case ScheduleInterval.Hourly:
                        messages.Add($"Run the migration every hour starting from “{schedule.StartFrom}” and ending on “{schedule.EndsOn}”.{jobName}");
                        break;
                    case ScheduleInterval.Daily:
                        messages.Add($"Run the migration every day at “{schedule.Daily.Time:hh\\:mm\\:ss}” starting from “{schedule.StartFrom}” and ending on “{schedule.EndsOn}”.{jobName}");
                        break;
                    case ScheduleInterval.Weekly:
                        messages.Add($"Run the migration every week on “{schedule.Weekly.Day}” at “{schedule.Weekly.Time}” starting from “{schedule.StartFrom}” and ending on “{schedule.EndsOn}”.{jobName}");
                        break;
                    case ScheduleInterval.Monthly:
                        messages.Add($"Run the migration on day “{schedule.Monthly.SchduleDate.Day}” of every month at “{schedule.Monthly.Time}” starting from “{schedule.StartFrom}” and ending on “{schedule.EndsOn}”.{jobName}");
                        break;
                }
            }
            else if (!IsContentMigration)
                messages.Add("Run the migration now.");
            GeneralSettingsMsgs = messages;
        }

        /// <summary>Moves the wizard to the next screen (start the migration or save the settings).</summary>
        public void StartTeamMigratinAsync()
        {
            EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
        }
    }
}
