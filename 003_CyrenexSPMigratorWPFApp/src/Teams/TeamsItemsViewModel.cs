/*
 * Acts as the conductor that holds the Teams tabs. The home view model is the first item, and each
 * migration wizard is a view model resolved from the container and activated as a further tab.
 * Tabs are opened by direct calls from the home view model and by OpenMigrationTabMessage. They
 * are closed by CloseTeamsTabMessage, which can also send the user to the scheduling section. The
 * two Slack flags are filled from the licence, and also from the values the home view model passes
 * when the Slack wizard opens. These flags then decide whether the Slack chat and private-channel
 * tabs may open.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.WPF.App.Common.ViewModels;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.FileSystemToTeams;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SharePointToTeams;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams.Private;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System.Linq;
using System.Windows.Controls;
using Cyrenex.SPMigrator.SKModels;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Teams
{
    public class TeamsItemsViewModel : BaseMigrationItemsViewModel, IHandle<NavigateToMessage>, IHandle<LicenseExpiredMessage>, IHandle<MigrationSessionReport>, IHandle<OpenCyrenexBroswerMessage>, IHandle<ShowLicenseDialogMessage>, IHandle<OpenMigrationTabMessage>, IHandle<LicenseModel>, IHandle<CloseTeamsTabMessage>
    {
        #region Properties

        /// <summary>
        /// Written both by Handle(LicenseModel) and by AddItemSlackToTeams, so the last writer
        /// decides what OpenMigrationTabMessage allows.
        /// </summary>
        private bool isSlackUserMessagesActive;
        public bool IsSlackUserMessagesActive
        {
            get { return isSlackUserMessagesActive; }
            set
            {
                isSlackUserMessagesActive = value;
                NotifyOfPropertyChange(() => IsSlackUserMessagesActive);
            }
        }

        private bool isSlackPrivateChannelsActive;
        public bool IsSlackPrivateChannelsActive
        {
            get { return isSlackPrivateChannelsActive; }
            set
            {
                isSlackPrivateChannelsActive = value;
                NotifyOfPropertyChange(() => IsSlackPrivateChannelsActive);
            }
        }

        #endregion

        /// <summary>
        /// Registers the home view model as the first tab, then reads the licence already stored in
        /// the client context.
        /// </summary>
        public TeamsItemsViewModel(IEventAggregator eventAggregator, IMigrationHistoryManager migrationHistoryManager, IMetroDialogManager dialogManager) : base(eventAggregator, migrationHistoryManager, dialogManager)
        {
            // Tells the base class which module this conductor serves.
            ModuleType = ModuleType.Teams;
            Items.Add(this.GetInstance<TeamsHomeViewModel>());
            Handle(MigratorClientContext.Current.LicenseInfo);
        }

        public void AddItemSPToTeams()
        {
            var viewModel = this.GetInstance<SPToTeamsMigrationViewModel>();
            ActivateItem(viewModel);
        }

        public void AddItemFSToTeams()
        {
            var viewModel = this.GetInstance<FileSystemToTeamsHomeViewModel>();
            ActivateItem(viewModel);
        }

        public void AddItemTeamsToTeams()
        {
            var viewModel = this.GetInstance<TeamsToTeamsHomeViewModel>();
            ActivateItem(viewModel);
        }

        /// <summary>
        /// Copies the flags onto this conductor and onto the Slack home view model before
        /// activating it. This keeps the home screen and the later tab-opening guards in step. For
        /// example, passing false for privateChannelsActive makes a later SlackPrivateChannels
        /// message return early.
        /// </summary>
        public void AddItemSlackToTeams(bool userMsgsActive, bool privateChannelsActive)
        {
            var viewModel = this.GetInstance<SlackHomeViewModel>();
            viewModel.IsSlackUserMessagesActive = IsSlackUserMessagesActive = userMsgsActive;
            viewModel.IsSlackPrivateChannelsActive = IsSlackPrivateChannelsActive = privateChannelsActive;
            ActivateItem(viewModel);
        }

        /// <summary>
        /// Replaces the sending tab with the next wizard step.
        /// </summary>
        public void Handle(OpenMigrationTabMessage message)
        {
            // These two guards return before any tab is closed, so a Slack chat or private-channel
            // request the licence does not cover leaves the current tab open.
            if (message.MigrationTabItem == MigrationModule.SlackPrivateChannels && IsSlackPrivateChannelsActive == false)
                return;
            if (message.MigrationTabItem == MigrationModule.SlackUserMessages && IsSlackUserMessagesActive == false)
                return;
            var activeItem = GetDeActivateItem(message);
            // Closes the tab chosen by GetDeActivateItem before the new step opens, so it is
            // removed rather than only hidden.
            DeactivateItem(activeItem, true);

            // A module not listed in this switch still closes the old tab, but opens no new one.
            switch (message.MigrationTabItem)
            {
                case MigrationModule.TeamsToTeams:
                    var teamsTeamsViewModel = this.GetInstance<TeamsToTeamsViewModel>();
                    ActivateItem(teamsTeamsViewModel);
                    break;
                case MigrationModule.TeamsToTeamsContent:
                    var contentTeamsTeamsViewModel = this.GetInstance<TeamsToTeamsContentViewModel>();
                    ActivateItem(contentTeamsTeamsViewModel);
                    break;
                case MigrationModule.SlackToTeams:
                    var slackTeamsViewModel = this.GetInstance<SlackToTeamsViewModel>();
                    ActivateItem(slackTeamsViewModel);
                    break;
                case MigrationModule.SlackToTeamsContent:
                    var slackContentTeamsViewModel = this.GetInstance<SlackContentsToTeamsViewModel>();
                    ActivateItem(slackContentTeamsViewModel);
                    break;
                case MigrationModule.FSToTeams:
                    var fsTeamsViewModel = this.GetInstance<FileSystemToTeamsViewModel>();
                    ActivateItem(fsTeamsViewModel);
                    break;
                case MigrationModule.FSToTeamsContent:
                    var fsTeamsContentViewModel = this.GetInstance<FileSystemToTeamsContentViewModel>();
                    ActivateItem(fsTeamsContentViewModel);
                    break;
                case MigrationModule.SlackToTeamsConversations:
                    var slackConversationViewModel = this.GetInstance<SlackToTeamsConversationMigrationViewModel>();
                    ActivateItem(slackConversationViewModel);
                    break;
                case MigrationModule.SlackUserMessages:
                    var slackChatViewModel = this.GetInstance<SlackToTeamsChatMigrationViewModel>();
                    ActivateItem(slackChatViewModel);
                    break;
                case MigrationModule.SlackPrivateChannels:
                    var slackPrivateChannelsViewModel = this.GetInstance<SKPrivateChannelsToTeamsViewModel>();
                    ActivateItem(slackPrivateChannelsViewModel);
                    break;
            }
        }

        /// <summary>
        /// Closes the wizard tab that sent the message. A wizard that has just scheduled its jobs
        /// sends its master job: the scheduling section is then opened on that job.
        /// </summary>
        public void Handle(CloseTeamsTabMessage message)
        {
            // Closing happens first. The scheduling navigation below runs even when no tab matched
            // the message.
            var tab = GetDeActivateItem(message);
            if (tab != null)
                DeactivateItem(tab, true);
            if (message?.ScheduleMasterItem == null)
                return;
            // The menu switch to scheduling is published before the request that opens the master
            // job's schedule view. Both are sent on the UI thread.
            EventAggregator.PublishOnUIThread(new MenuMessage { MenuItem = MigratorMenu.SchedulingMigration });
            EventAggregator.PublishOnUIThread(new NavigateToTeamsScheduleView { ScheduleMasterItem = message.ScheduleMasterItem });
        }

        /// <summary>
        /// Updates only the two Slack flags. A null message or a null package list leaves both
        /// unchanged.
        /// </summary>
        public void Handle(LicenseModel message)
        {
            if (message?.Packages != null)
            {
                // True when any known package for that module has its Id in the licence's package
                // list.
                IsSlackUserMessagesActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.SlackUserMessages && message.Packages.Contains(s.Id));
                IsSlackPrivateChannelsActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.SlackPrivateChannels && message.Packages.Contains(s.Id));
            }
        }
    }
}
