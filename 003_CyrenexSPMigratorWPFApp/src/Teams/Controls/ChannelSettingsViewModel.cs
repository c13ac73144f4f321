/*
 * Wraps a ChannelConfigurationViewModel as one step of a multi-screen flow. The constructor builds
 * the inner model for a target connection and team name. FetchChannelsAsync passes channel loading
 * on to the inner model. NavigateToNextScreen checks the user's channel selection, writes the
 * results onto the inner model's flags, and only then publishes a NavigationMessage for
 * NextScreenNumber under the parent's id.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    public class ChannelSettingsViewModel : BaseWidgetScreen
    {
        private ChannelConfigurationViewModel channelConfigurationViewModel;
        public ChannelConfigurationViewModel ChannelConfigurationViewModel { get { return channelConfigurationViewModel; } set { channelConfigurationViewModel = value; NotifyOfPropertyChange(() => ChannelConfigurationViewModel); } }
        public bool IsAnyTeamMigrating { get => isAnyTeamMigrating; set { isAnyTeamMigrating = value; NotifyOfPropertyChange(() => IsAnyTeamMigrating); } }
        public Visibility PreviousBtnVisibility { get => previousBtnVisibility; set { previousBtnVisibility = value; NotifyOfPropertyChange(() => PreviousBtnVisibility); } }
        private bool isAnyTeamMigrating = true;
        private Visibility previousBtnVisibility;

        public ChannelSettingsViewModel(
            IEventAggregator eventAggregator,
            IMigrationBaseFactory migrationBaseFactory,
            Guid parentId,
            MicrosoftConnection targetConnection,
            int nextScreenNumber,
            string teamNmae,
            bool isContentMigration = false) : base(eventAggregator, migrationBaseFactory, parentId)
        {
            NextScreenNumber = nextScreenNumber;
            // The inner model shares this screen's aggregator, factory and parent id, so its
            // messages reach the same parent.
            ChannelConfigurationViewModel = new ChannelConfigurationViewModel(EventAggregator, MigrationBaseFactory, parentId, targetConnection, true) { TeamName = teamNmae };
        }

        public async Task FetchChannelsAsync(string teamId, List<ChannelResource> channelResources, string destTeamId)
        {
            await ChannelConfigurationViewModel.FetchChannelsAsync(null, channelResources, destTeamId);
        }

        public void NavigateToNextScreen()
        {
            var selChannelResources = ChannelConfigurationViewModel.Channels.Where(s => s.CanMigrate);
            // Where is deferred, so Count() enumerates the current Channels here, and the Any call
            // below enumerates them again.
            ChannelConfigurationViewModel.IsAnyChannelSelected = selChannelResources.Count() > 0;
            // If no channel is marked CanMigrate, the method stops here: IsAnyErrorAvailable keeps
            // its previous value and no navigation happens.
            if (ChannelConfigurationViewModel.IsAnyChannelSelected)
            {
                ChannelConfigurationViewModel.IsAnyErrorAvailable = selChannelResources.Any(s => !s.IsValidName);
                // For example, three selected channels with one invalid name set
                // IsAnyErrorAvailable to true and block navigation. The message is published only
                // when every selected channel has a valid name.
                if (!ChannelConfigurationViewModel.IsAnyErrorAvailable)
                   EventAggregator.PublishOnCurrentThread(new NavigationMessage() { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
            }
        }
    }
}
