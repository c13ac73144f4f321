/*
 * Decides which Slack-to-Teams migration entries are enabled from the license's package ids, and
 * asks for a migration tab to be opened when one is chosen. The constructor subscribes to the
 * event aggregator and then applies the current license at once, so both flags are set before any
 * LicenseModel message arrives.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    public class SlackHomeViewModel : Screen, IHandle<LicenseModel>
    {
        public Guid ViewModelId { get; set; }

        private IEventAggregator _eventAggregator;

        public override string DisplayName => "Slack To Teams";

        bool isSlackUserMessagesActive;

        public bool IsSlackUserMessagesActive
        {
            get { return isSlackUserMessagesActive; }
            set { isSlackUserMessagesActive = value; NotifyOfPropertyChange(() => IsSlackUserMessagesActive); }
        }

        bool isSlackPrivateChannelsActive;

        public bool IsSlackPrivateChannelsActive
        {
            get { return isSlackPrivateChannelsActive; }
            set { isSlackPrivateChannelsActive = value; NotifyOfPropertyChange(() => IsSlackPrivateChannelsActive); }
        }

        public SlackHomeViewModel(IEventAggregator eventAggregator)
        {
            ViewModelId = Guid.NewGuid();
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            // Seeds the flags from the license already loaded; with a null license or package list
            // they stay false.
            Handle(MigratorClientContext.Current.LicenseInfo);
        }

        public void OpenSlackToTeams(MigrationModule migrationModule)
        {
            // This only publishes; the tab is opened by whatever handles OpenMigrationTabMessage.
            _eventAggregator.PublishOnUIThread(new OpenMigrationTabMessage() { ViewModelId = ViewModelId, MigrationTabItem = migrationModule });
            NotifyOfPropertyChange(() => DisplayName);
        }

        public void Handle(LicenseModel message)
        {
            // A null license or package list leaves both flags at their previous values rather
            // than clearing them.
            if (message?.Packages != null)
            {
                // A flag is true when any SKConstant.Packages entry for that module has an Id
                // listed in the license's packages.
                IsSlackPrivateChannelsActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.SKSlackToTeamsPrivateChannel && message.Packages.Contains(s.Id));
                IsSlackUserMessagesActive = SKConstant.Packages.Any(s => s.Module == MigrationModule.SKSlackToTeams && message.Packages.Contains(s.Id));
            }
        }
    }
}
