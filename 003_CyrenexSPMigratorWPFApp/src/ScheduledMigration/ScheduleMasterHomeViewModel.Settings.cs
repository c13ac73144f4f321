using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    public partial class ScheduleMasterHomeViewModel
    {
        FSToTeamsSettingsViewModel fsToTeamsSettingsViewModel;
        FSContentToTeamsSettingsViewModel fsContentToTeamsSettingsViewModel;
        SlackToTeamsSettingsViewModel slackToTeamsSettingsViewModel;
        SlackContentToTeamsSettingsViewModel slackContentToTeamsSettingsViewModel;
        SlackConversationSettingsViewModel slackConversationSettingsViewModel;
        TeamsToTeamsContentSettingsViewModel teamsToTeamsContentSettingsViewModel;

        /// <summary>The Teams to Teams content plans' settings screen; shown while set.</summary>
        public TeamsToTeamsContentSettingsViewModel TeamsToTeamsContentSettingsViewModel
        {
            get { return teamsToTeamsContentSettingsViewModel; }
            set { teamsToTeamsContentSettingsViewModel = value; NotifyOfPropertyChange(() => TeamsToTeamsContentSettingsViewModel); }
        }

        /// <summary>The Slack plans' settings screens (channels, channel contents, conversations); shown while set.</summary>
        public SlackToTeamsSettingsViewModel SlackToTeamsSettingsViewModel
        {
            get { return slackToTeamsSettingsViewModel; }
            set { slackToTeamsSettingsViewModel = value; NotifyOfPropertyChange(() => SlackToTeamsSettingsViewModel); }
        }

        public SlackContentToTeamsSettingsViewModel SlackContentToTeamsSettingsViewModel
        {
            get { return slackContentToTeamsSettingsViewModel; }
            set { slackContentToTeamsSettingsViewModel = value; NotifyOfPropertyChange(() => SlackContentToTeamsSettingsViewModel); }
        }

        public SlackConversationSettingsViewModel SlackConversationSettingsViewModel
        {
            get { return slackConversationSettingsViewModel; }
            set { slackConversationSettingsViewModel = value; NotifyOfPropertyChange(() => SlackConversationSettingsViewModel); }
        }

        /// <summary>The file system plans' settings screens; shown while set (the view's ContentControls).</summary>
        public FSToTeamsSettingsViewModel FSToTeamsSettingsViewModel
        {
            get { return fsToTeamsSettingsViewModel; }
            set { fsToTeamsSettingsViewModel = value; NotifyOfPropertyChange(() => FSToTeamsSettingsViewModel); }
        }

        public FSContentToTeamsSettingsViewModel FSContentToTeamsSettingsViewModel
        {
            get { return fsContentToTeamsSettingsViewModel; }
            set { fsContentToTeamsSettingsViewModel = value; NotifyOfPropertyChange(() => FSContentToTeamsSettingsViewModel); }
        }

        /// <summary>
        /// Opens the plan kind's settings screen inside this screen, in place of the job list, for
        /// the items named (a job's own "Settings"), or, with none named, the checked items or else
        /// every item of the plan. The screen answers with CloseAddDialogMessage under this
        /// screen's id (Handle(CloseAddDialogMessage) shows the list again). The SharePoint to Teams,
        /// Teams to Teams (and its content) and file system (and file system content) to Teams plans have a settings screen.
        /// </summary>
        public void OpenSettings(List<int> scheduledItemIds)
        {
            var all = Scheduled == null
                ? new List<ScheduledItemViewModel>()
                : Scheduled.SelectMany(s => s.rawScheduledJobs.Count > 0 ? s.rawScheduledJobs : s.ScheduledJobs.ToList()).ToList();
            List<ScheduledItem> items;
            if (scheduledItemIds != null && scheduledItemIds.Count > 0)
                items = all.Where(s => scheduledItemIds.Contains(s.ScheduledItem.Id)).Select(s => s.ScheduledItem).ToList();
            else
            {
                items = all.Where(s => s.IsChecked).Select(s => s.ScheduledItem).ToList();
                if (items.Count == 0)
                    items = all.Select(s => s.ScheduledItem).ToList();
            }
            items = items.GroupBy(s => s.Id).Select(g => g.First()).ToList();
            if (items.Count == 0 || ScheduleMasterItem == null)
                return;

            switch (ScheduleMasterItem.MigrationModule)
            {
                case MigrationModule.SPToTeams:
                    SPToTeamsSettingsViewModel = new SPToTeamsSettingsViewModel(ScheduleMasterItem, items, _viewModelId);
                    SPToTeamsSettingsViewVisibility = Visibility.Visible;
                    JobsVisibility = Visibility.Collapsed;
                    break;
                case MigrationModule.TeamsToTeams:
                    TeamsToTeamsSettingsViewModel = new TeamsToTeamsSettingsViewModel(ScheduleMasterItem, items, _viewModelId);
                    TeamsToTeamsViewVisibility = Visibility.Visible;
                    JobsVisibility = Visibility.Collapsed;
                    break;
                case MigrationModule.FileSystemToTeams:
                    FSToTeamsSettingsViewModel = new FSToTeamsSettingsViewModel(ScheduleMasterItem, items, _viewModelId);
                    JobsVisibility = Visibility.Collapsed;
                    break;
                case MigrationModule.FileSystemToTeamsContent:
                    FSContentToTeamsSettingsViewModel = new FSContentToTeamsSettingsViewModel(ScheduleMasterItem, items, _viewModelId);
                    JobsVisibility = Visibility.Collapsed;
                    break;
                case MigrationModule.SlackToTeams:
                    // The channels and the conversations wizards both plan under SlackToTeams; a
                    // conversations job's source items are chats (each with its ChatType).
                    if (items[0].SelectedSourceItems?.Contains("\"ChatType\"") == true)
                        SlackConversationSettingsViewModel = new SlackConversationSettingsViewModel(ScheduleMasterItem, items, _viewModelId);
                    else
                        SlackToTeamsSettingsViewModel = new SlackToTeamsSettingsViewModel(ScheduleMasterItem, items, _viewModelId);
                    JobsVisibility = Visibility.Collapsed;
                    break;
                case MigrationModule.TeamToTeamsContent:
                    TeamsToTeamsContentSettingsViewModel = new TeamsToTeamsContentSettingsViewModel(ScheduleMasterItem, items, _viewModelId);
                    JobsVisibility = Visibility.Collapsed;
                    break;
                case MigrationModule.SlackToTeamsContent:
                    SlackContentToTeamsSettingsViewModel = new SlackContentToTeamsSettingsViewModel(ScheduleMasterItem, items, _viewModelId);
                    JobsVisibility = Visibility.Collapsed;
                    break;
            }
        }
    }
}
