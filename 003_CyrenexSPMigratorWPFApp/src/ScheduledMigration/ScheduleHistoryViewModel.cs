/*
 * Backs a screen listing the run history of one scheduled migration. Assigning ScheduledItem sets
 * the module flags first, then deserializes the item's MigrationConfig JSON into ScheduledConfig.
 * That setter fills the source and destination connections and, for Slack modules, the Slack
 * connection held in AditionalInfo. GetScheduledHistoryAsync fetches one page through the history
 * manager using the shared GridSettings, then copies the paging totals back into the base-class
 * properties. Reloads come from page-size changes after the first activation, from RefreshData,
 * and from UpdateScheduledMigrationsMessage events. ScheduledItem has to be assigned before any
 * reload, because the fetch reads its Id.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Helper;
using Cyrenex.SPMigrator.WPF.App.Core;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    public class ScheduleHistoryViewModel : PaginationBaseScreen, IHandle<UpdateScheduledMigrationsMessage>
    {
        private BindableCollection<ScheduledHistoryDetails> history;
        private Connection sourceConnection;
        private Connection destinationConnection;
        private MicrosoftConnection microsoftConnection;
        private MicrosoftConnection destMicrosoftConnection;
        private SlackConnection sourceSlackConnection;
        private MigrationConfigPackage scheduledConfig;
        private Daily daily;
        private Weekly weekly;
        private Monthly monthly;
        private Hourly hourly;
        private OneTime oneTime;
        private MigrationModule migrationModule;
        private ScheduledItem scheduledItem;
        private bool isTeamsMigration;
        private bool isSlackToTeamsMigration;
        private bool isSpToTeamsMigration;
        private ScheduledHistory selectedHistory;
        private ItemsPerPage currentItemsPerPage;
        /// <summary>
        /// True from construction until the first Activated event; while it is true, changing
        /// CurrentItemsPerPage does not start a fetch.
        /// </summary>
        private bool _isFirstTimeLoad;
        private bool isTeamsModule;
        private string migrateAs;
        private int masterJobId;

        /// <summary>
        /// Pack URI of an image resource inside this assembly, used as the tab icon.
        /// </summary>
        public string TabImage => "/Cyrenex.SPMigrator.WPF.App;component/Images/history.png";

        public bool IsSessionView => true;

        /// <summary>
        /// Yields "&lt;Title&gt; History" for the assigned item, or an empty string when none is
        /// assigned.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return ScheduledItem != null ? ScheduledItem.Title + " History" : string.Empty;
            }
        }

        /// <summary>
        /// Collaborators injected through the constructor; the history manager performs every fetch
        /// and the aggregator carries messages both in and out.
        /// </summary>
        private IMigrationHistoryManager _migrationHistoryManager { get; set; }
        private IEventAggregator _eventAggregator { get; set; }

        public BindableCollection<ScheduledHistoryDetails> History
        {
            get { return history; }
            set
            {
                history = value;
                NotifyOfPropertyChange(() => History);
            }
        }

        public Connection SourceConnection
        {
            get { return sourceConnection; }
            set
            {
                sourceConnection = value;
                NotifyOfPropertyChange(() => SourceConnection);
            }
        }

        public Connection DestinationConnection
        {
            get { return destinationConnection; }
            set
            {
                destinationConnection = value;
                NotifyOfPropertyChange(() => DestinationConnection);
            }
        }

        public MicrosoftConnection SourceMicrosoftConnection
        {
            get { return microsoftConnection; }
            set
            {
                microsoftConnection = value;
                NotifyOfPropertyChange(() => SourceMicrosoftConnection);
            }
        }

        public MicrosoftConnection DestMicrosoftConnection
        {
            get { return destMicrosoftConnection; }
            set
            {
                destMicrosoftConnection = value;
                NotifyOfPropertyChange(() => DestMicrosoftConnection);
            }
        }

        public SlackConnection SourceSlackConnection
        {
            get { return sourceSlackConnection; }
            set
            {
                sourceSlackConnection = value;
                NotifyOfPropertyChange(() => SourceSlackConnection);
            }
        }

        /// <summary>
        /// When the value is null, only the field changes and the notification is raised; every
        /// connection property keeps its previous value.
        /// </summary>
        public MigrationConfigPackage ScheduledConfig
        {
            get { return scheduledConfig; }
            set
            {
                scheduledConfig = value;
                if (value != null)
                {
                    SourceConnection = value.SourceConnection;
                    DestinationConnection = value.DestinationConnection;
                    // Only the first entry of each MicrosoftConnections list is shown; a null or
                    // empty list leaves the previous Microsoft connection in place.
                    if (value.SourceConnection != null && value.SourceConnection.MicrosoftConnections != null && value.SourceConnection.MicrosoftConnections.Count > 0)
                    {
                        SourceMicrosoftConnection = value.SourceConnection.MicrosoftConnections[0];
                    }
                    if (value.DestinationConnection != null && value.DestinationConnection.MicrosoftConnections != null && value.DestinationConnection.MicrosoftConnections.Count > 0)
                    {
                        DestMicrosoftConnection = value.DestinationConnection.MicrosoftConnections[0];
                    }

                    // This relies on MigrationModule already being set, which the ScheduledItem
                    // setter does before assigning this property. SlackToTeams always attempts to
                    // read AditionalInfo, while SlackToTeamsDelta does so only when AditionalInfo
                    // is non-null.
                    if (MigrationModule == MigrationModule.SlackToTeams || (MigrationModule == MigrationModule.SlackToTeamsDelta && ScheduledItem.AditionalInfo != null))
                    {
                        try
                        {
                            SlackMigrationInfo slackMigrationInfo = JsonConvert.DeserializeObject<SlackMigrationInfo>(ScheduledItem.AditionalInfo);
                            SourceSlackConnection = slackMigrationInfo.SlackConnection;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                NotifyOfPropertyChange(() => ScheduledConfig);
            }
        }

        /// <summary>
        /// False when no item is assigned or when the module is SpToSpOnline, GetWebBrowserItems or
        /// AlfrescoToSP.
        /// </summary>
        public bool ShowSourceConnection
        {
            get
            {
                return ScheduledItem != null
                    && (ScheduledItem.MigrationModule != MigrationModule.SpToSpOnline
                    && ScheduledItem.MigrationModule != MigrationModule.GetWebBrowserItems
                    && ScheduledItem.MigrationModule != MigrationModule.AlfrescoToSP);
            }
        }

        /// <summary>
        /// False when no item is assigned or when the module is SPOnlineToSP.
        /// </summary>
        public bool ShowDestConnection
        {
            get
            {
                return ScheduledItem != null && ScheduledItem.MigrationModule != MigrationModule.SPOnlineToSP;
            }
        }

        public Daily Daily
        {
            get { return daily; }
            set
            {
                daily = value;
                NotifyOfPropertyChange(() => Daily);
            }
        }

        public Weekly Weekly
        {
            get { return weekly; }
            set
            {
                weekly = value;
                NotifyOfPropertyChange(() => Weekly);
            }
        }

        public Monthly Monthly
        {
            get { return monthly; }
            set
            {
                monthly = value;
                NotifyOfPropertyChange(() => Monthly);
            }
        }

        public Hourly Hourly
        {
            get { return hourly; }
            set
            {
                hourly = value;
                NotifyOfPropertyChange(() => Hourly);
            }
        }

        public OneTime OneTime
        {
            get { return oneTime; }
            set
            {
                oneTime = value;
                NotifyOfPropertyChange(() => OneTime);
            }
        }

        public MigrationModule MigrationModule
        {
            get { return migrationModule; }
            set
            {
                migrationModule = value;
                NotifyOfPropertyChange(() => MigrationModule);
            }
        }

        public ScheduledItem ScheduledItem
        {
            get { return scheduledItem; }
            set
            {
                scheduledItem = value;
                // The module flags are recomputed only for a non-null item; assigning null leaves
                // them as they were.
                if (value != null)
                {
                    MigrationModule = value.MigrationModule;
                    // Five modules count as Teams modules. The narrower flags below split them
                    // into SharePoint-to-Teams, Teams-to-Teams (plain or custom) and
                    // Slack-to-Teams (full or delta).
                    IsTeamsModule = MigrationModule == MigrationModule.SpToTeams
                        || MigrationModule == MigrationModule.TeamsToTeams
                        || MigrationModule == MigrationModule.TeamsToTeamsCustom
                        || MigrationModule == MigrationModule.SlackToTeams
                        || MigrationModule == MigrationModule.SlackToTeamsDelta;

                    IsSpToTeamsMigration = MigrationModule == MigrationModule.SpToTeams;
                    IsTeamsMigration = MigrationModule == MigrationModule.TeamsToTeamsCustom
                        || MigrationModule == MigrationModule.TeamsToTeams;

                    IsSlackToTeamsMigration = MigrationModule == MigrationModule.SlackToTeams
                        || MigrationModule == MigrationModule.SlackToTeamsDelta;
                }

                // ShowSourceConnection and ShowDestConnection are computed from ScheduledItem and
                // have no setters, so their change notifications are raised by hand here.
                NotifyOfPropertyChange(() => ShowSourceConnection);
                NotifyOfPropertyChange(() => ShowDestConnection);
                // Must come after MigrationModule is updated, because the ScheduledConfig setter
                // branches on it.
                ScheduledConfig = value != null ? JsonConvert.DeserializeObject<MigrationConfigPackage>(value.MigrationConfig) : null;
                NotifyOfPropertyChange(() => ScheduledItem);
            }
        }

        public bool IsTeamsMigration
        {
            get { return isTeamsMigration; }
            set
            {
                isTeamsMigration = value;
                NotifyOfPropertyChange(() => IsTeamsMigration);
            }
        }

        public bool IsSlackToTeamsMigration
        {
            get { return isSlackToTeamsMigration; }
            set
            {
                isSlackToTeamsMigration = value;
                NotifyOfPropertyChange(() => IsSlackToTeamsMigration);
            }
        }

        public bool IsSpToTeamsMigration
        {
            get { return isSpToTeamsMigration; }
            set
            {
                isSpToTeamsMigration = value;
                NotifyOfPropertyChange(() => IsSpToTeamsMigration);
            }
        }

        public ScheduledHistory SelectedHistory
        {
            get { return selectedHistory; }
            set
            {
                selectedHistory = value;
                NotifyOfPropertyChange(() => SelectedHistory);
            }
        }

        public ItemsPerPage CurrentItemsPerPage
        {
            get { return currentItemsPerPage; }
            set
            {
                currentItemsPerPage = value;
                NotifyOfPropertyChange(() => CurrentItemsPerPage);
                // Any change of page size returns to page 1. After activation it also starts a
                // reload, which is not awaited.
                GridSettings.PageIndex = 1;
                if (!_isFirstTimeLoad)
                    GetScheduledHistoryAsync();
            }
        }

        public bool IsTeamsModule
        {
            get { return isTeamsModule; }
            set
            {
                isTeamsModule = value;
                NotifyOfPropertyChange(() => IsTeamsModule);
            }
        }

        public string MigrateAs
        {
            get { return migrateAs; }
            set
            {
                migrateAs = value;
                NotifyOfPropertyChange(() => MigrateAs);
            }
        }

        public int MasterJobId
        {
            get { return masterJobId; }
            set
            {
                masterJobId = value;
                NotifyOfPropertyChange(() => MasterJobId);
            }
        }

        public ScheduleHistoryViewModel(IMigrationHistoryManager historyManager, IEventAggregator eventAggregator)
        {
            _migrationHistoryManager = historyManager;
            _eventAggregator = eventAggregator;
            // Subscribing is what routes UpdateScheduledMigrationsMessage to Handle.
            _eventAggregator.Subscribe(this);
            // Set before CurrentItemsPerPage below, so the setter skips its fetch while
            // ScheduledItem is still null.
            _isFirstTimeLoad = true;

            GridSettings = new GridSettings();
            CurrentItemsPerPage = ItemsPerPage.Fifty;

            Activated += ScheduledJobsViewModel_Activated;
        }

        /// <summary>
        /// Clearing the flag on the first activation lets later page-size changes trigger reloads.
        /// </summary>
        private void ScheduledJobsViewModel_Activated(object sender, ActivationEventArgs e)
        {
            _isFirstTimeLoad = false;
        }

        public async Task GetScheduledHistoryAsync()
        {
            IsBusy = true;
            // The page size is copied from the enum into GridSettings. The manager receives
            // GridSettings together with the item Id and MigrationStatus.NotSet.
            GridSettings.ItemsPerPage = (int)CurrentItemsPerPage;

            List<ScheduledHistoryDetails> result = await _migrationHistoryManager.GetAllScheduledHistoryAsync(GridSettings, MigrationStatus.NotSet, ScheduledItem.Id);

            // MigrateAs is set only for SharePoint-to-Teams jobs whose source is a team library
            // item; otherwise it keeps its previous value. For example, Folder with CustomName
            // "Docs" and ParentChannelName "General" gives "Migrate Docs as Folder into channel
            // General". Library gives "Library", and any other option gives "Channel".
            if (ScheduledItem.MigrationModule == MigrationModule.SpToTeams && ScheduledItem.SharePointObect == SharePointSiteObject.TeamLibraryItem)
            {
                TeamLibraryItem TeamLibraryItem = JsonConvert.DeserializeObject<TeamLibraryItem>(ScheduledItem.SelectedSourceItems);

                MigrateAs = TeamLibraryItem.SPObjectMigrateAs == SPObjectMigrateAs.Folder ? "Migrate " + TeamLibraryItem.CustomName + " as Folder into channel " + TeamLibraryItem.ParentChannelName
                    : (TeamLibraryItem.SPObjectMigrateAs == SPObjectMigrateAs.Library ? "Library" : "Channel");
            }
            // Only the returned page is sorted, with the most recent CompletedOn first.
            History = new BindableCollection<ScheduledHistoryDetails>(result.OrderByDescending(s => s.CompletedOn));
            HasItems = History.Any();

            // The totals are read back from GridSettings after the fetch, not taken from the
            // result list.
            TotalItems = GridSettings.TotalRecords;
            TotalPages = GridSettings.TotalPages;
            CurrentPageIndex = GridSettings.PageIndex;
            IsBusy = false;
        }

        public void OpenSession()
        {
            // Does nothing when no row is selected. Otherwise it publishes the selected run's
            // ReportId on the calling thread.
            if (SelectedHistory != null)
            {
                _eventAggregator.PublishOnCurrentThread(new OpenScheduledSessionReport(SelectedHistory.ReportId));
            }
        }

        protected override async Task RefreshData()
        {
            await GetScheduledHistoryAsync();
        }

        /// <summary>
        /// A null message, or one with CanUpdate false, is ignored.
        /// </summary>
        public async void Handle(UpdateScheduledMigrationsMessage message)
        {
            if (message != null && message.CanUpdate)
                await GetScheduledHistoryAsync();
        }
    }
}
