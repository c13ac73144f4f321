/*
 * Shared view-model base for the Slack-to-Teams migration wizard. It holds the sub-view-models and
 * visibility flags for each wizard step, writes transferred items to migration history and turns
 * their statuses into report counters. Queued saves go through SaveQueuedTransferredItem, which
 * writes to the history manager and, in update and bulk modes, folds each outcome into
 * MigrationConfig.Report. It then always copies the report into the bound counters through
 * UpdateUI. The class also reacts to busy messages addressed to its ViewModelId, and to
 * device-code Microsoft connections by refreshing the target Teams connection list.
 */
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.MessageType;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    public class SlackToTeamsBase : MigrationBaseScreen, IHandle<BusyMessage>, IHandle<AutoConnectMicrosoftConnectionMessage>
    {

        Controls.WizardInfoViewModel _wizardInfoViewModel;
        public Controls.WizardInfoViewModel WizardInfoViewModel
        {
            get { return _wizardInfoViewModel; }
            set { _wizardInfoViewModel = value; NotifyOfPropertyChange(() => WizardInfoViewModel); }
        }

        /// <summary>
        /// The wizard starts on step 1.
        /// </summary>
        int _currentScreenNumber = 1;

        public int CurrentScreenNumber
        {
            get { return _currentScreenNumber; }
            set { _currentScreenNumber = value; NotifyOfPropertyChange(() => CurrentScreenNumber); }
        }

        private bool _isMigrationInProgress;

        public override bool IsMigrationInProgress
        {
            get => _isMigrationInProgress;
            set
            {
                _isMigrationInProgress = value;
                NotifyOfPropertyChange(() => IsMigrationInProgress);
            }
        }


        MappingsViewModel _mappingsViewModel;
        public MappingsViewModel MappingsViewModel
        {
            get { return _mappingsViewModel; }
            set
            {
                _mappingsViewModel = value;
                NotifyOfPropertyChange(() => MappingsViewModel);
            }
        }

        Visibility _mappingsViewModelVisibility = Visibility.Collapsed;
        public Visibility MappingsViewModelVisibility
        {
            get { return _mappingsViewModelVisibility; }
            set
            {
                _mappingsViewModelVisibility = value;
                NotifyOfPropertyChange(() => MappingsViewModelVisibility);
            }
        }

        Visibility _sourceConnectionControlVisibility = Visibility.Collapsed;
        public Visibility SourceConnectionControlVisibility
        {
            get => _sourceConnectionControlVisibility;
            set
            {
                _sourceConnectionControlVisibility = value;
                NotifyOfPropertyChange(() => SourceConnectionControlVisibility);
            }
        }

        /// <summary>
        /// This field has no initializer, so it starts as Visibility.Visible, the enum's zero
        /// value, unlike the other panels here, which start Collapsed.
        /// </summary>
        Visibility _sourceSlackExplorerVisibility;
        public Visibility SourceSlackExplorerVisibility

        {
            get => _sourceSlackExplorerVisibility;
            set
            {
                _sourceSlackExplorerVisibility = value;
                NotifyOfPropertyChange(() => SourceSlackExplorerVisibility);
            }
        }

        SlackConnectionsControlViewModel _sourceConnection;

        public SlackConnectionsControlViewModel SourceConnection
        {
            get => _sourceConnection;
            set
            {
                _sourceConnection = value;
                NotifyOfPropertyChange(() => SourceConnection);
            }
        }

        /// <summary>
        /// Handle(AutoConnectMicrosoftConnectionMessage) does nothing while this target connection
        /// control is null.
        /// </summary>
        TeamsConnectionsControlViewModel _targetConnection;

        public TeamsConnectionsControlViewModel TargetConnection
        {
            get => _targetConnection;
            set
            {
                _targetConnection = value;
                NotifyOfPropertyChange(() => TargetConnection);
            }
        }

        Visibility _destinationConnectionVisibility = Visibility.Collapsed;

        public Visibility DestinationConnectionVisibility
        {
            get => _destinationConnectionVisibility;
            set
            {
                _destinationConnectionVisibility = value;
                NotifyOfPropertyChange(() => DestinationConnectionVisibility);
            }
        }

        SlackGlobalSettingsViewModel _slackGlobalSettingsViewModel;

        public SlackGlobalSettingsViewModel SlackGlobalSettingsViewModel
        {
            get { return _slackGlobalSettingsViewModel; }
            set
            {
                _slackGlobalSettingsViewModel = value;
                NotifyOfPropertyChange(() => SlackGlobalSettingsViewModel);
            }
        }

        Visibility _globalSettingsViewModelVisibility = Visibility.Collapsed;
        public Visibility GlobalSettingsViewModelVisibility
        {
            get { return _globalSettingsViewModelVisibility; }
            set
            {
                _globalSettingsViewModelVisibility = value;
                NotifyOfPropertyChange(() => GlobalSettingsViewModelVisibility);
            }
        }

        SlackToTeamsReviewViewModel _slackToTeamsReviewViewModel;
        public SlackToTeamsReviewViewModel SlackToTeamsReviewViewModel
        {
            get { return _slackToTeamsReviewViewModel; }
            set
            {
                _slackToTeamsReviewViewModel = value;
                NotifyOfPropertyChange(() => SlackToTeamsReviewViewModel);
            }
        }

        Visibility _slackToTeamsReviewViewModelVisibility = Visibility.Collapsed;

        public Visibility SlackToTeamsReviewViewModelVisibility
        {
            get { return _slackToTeamsReviewViewModelVisibility; }
            set
            {
                _slackToTeamsReviewViewModelVisibility = value;
                NotifyOfPropertyChange(() => SlackToTeamsReviewViewModelVisibility);
            }
        }


        private string busyMsg;

        public string BusyMsg
        {
            get { return busyMsg; }
            set { busyMsg = value; NotifyOfPropertyChange(() => BusyMsg); }
        }


        /// <summary>
        /// Passes its arguments to the base constructor with the event aggregator moved to last
        /// place; this class adds no setup of its own.
        /// </summary>
        public SlackToTeamsBase(ILifetimeScope scope,
                     IConnectionManager connectionManager,
                     IEventAggregator eventAggregator,
                     IMetroDialogManager metroDialogManager,
                     IMigrationHistoryManager migrationHistoryManager) : base(scope, connectionManager, metroDialogManager, migrationHistoryManager, eventAggregator)
        {
        }

        /// <summary>
        /// Stores one queued item or a batch, chosen by whether e.Items is null, in the way
        /// e.SaveMode selects, and counts the results in the report. Failures are logged through
        /// the config's logger instead of being rethrown, so the returned task completes normally
        /// and the failed item is not counted.
        /// </summary>
        protected override async Task SaveQueuedTransferredItem(TransferredItemSaveEventArgs e)
        {
            try
            {
                switch (e.SaveMode)
                {
                    // A plain Save only stores data; no report counter changes in this mode.
                    case SaveMode.Save:
                        // With no batch, the single item is tagged with the report id as its
                        // session before saving; a batch is saved as it is.
                        if (e.Items == null)
                        {
                            e.Item.SessionId = e.ReportId;
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Items);
                        }
                        break;
                    case SaveMode.Update:
                        if (e.Items == null)
                        {
                            e.Item.SessionId = e.ReportId;
                            // The update is keyed by the item's own ItemId, and the item is
                            // counted only after it succeeds, so a failed update is not counted.
                            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Item, e.Item.ItemId);
                            UpdateItemMigrationStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Items);
                            // Batch updates are counted one item at a time, because isUpdate is
                            // true.
                            UpdateStatistics(e.Items, true);
                        }
                        break;
                    // SaveInBulk inserts like Save but does not set SessionId on a single item,
                    // and it does count the results.
                    case SaveMode.SaveInBulk:
                        if (e.Items == null)
                        {
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Item);
                            UpdateItemMigrationStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Items);
                            UpdateStatistics(e.Items, true);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ((CyrenexBaseConfig)MigrationConfig).Logger.LogException(ex);
            }
            finally
            {
                // Runs even after an exception, so the on-screen counters show whatever was
                // recorded before the failure.
                UpdateUI();
            }
        }

        /// <summary>
        /// Adds one item's outcome to MigrationConfig.Report and, where it applies, to the progress
        /// count. Size arrives in bytes and is stored in megabytes: 5,242,880 bytes adds 5,242,880
        /// / 1024 / 1024 = 5.0. Only DetailsUpdated and PartiallyCopied add size and data consumed;
        /// a plain Success is only counted. Statuses not listed change no counter.
        /// </summary>
        private void UpdateItemMigrationStatistics(TransferredItem item)
        {
            switch (item.Status)
            {
                case ItemMigrationStatus.DetailsUpdated:
                    MigrationConfig.Report.Success++;                    
                    // UpdateDataConsumed receives the raw byte count, not the megabyte value.
                    MigrationConfig.Report.Size += item.Size / 1024d / 1024d;
                    UpdateDataConsumed(item.Size);
                    break;
                case ItemMigrationStatus.PartiallyCopied:
                    MigrationConfig.Report.PartiallyCopied++;                    
                    MigrationConfig.Report.Size += item.Size / 1024d / 1024d;
                    UpdateDataConsumed(item.Size);
                    break;
                case ItemMigrationStatus.Warning:
                    MigrationConfig.Report.Warning++;
                    // Warnings and errors, and no other status, are passed to CancelIfRequested
                    // after being counted.
                    CancelIfRequested(ItemMigrationStatus.Warning);
                    break;
                case ItemMigrationStatus.Success:
                    MigrationConfig.Report.Success++;
                    break;
                case ItemMigrationStatus.Error:
                    MigrationConfig.Report.Error++;
                    CancelIfRequested(ItemMigrationStatus.Error);
                    break;
                case ItemMigrationStatus.Skipped:
                    // Skipped items add to no counter, but they can still advance the progress
                    // below.
                    break;
            }

            // Progress does not depend on status: every item counts unless it is a SharePoint
            // Online object or has CanIncrementProgressBar set to false.
            if (item.SPObject != SharePointSiteObject.SharePointOnlineObjects && item.CanIncrementProgressBar)
                ListItemsMigrated++;
        }

        /// <summary>
        /// Applies a batch of outcomes. With isUpdate true, each item goes through
        /// UpdateItemMigrationStatistics, including size and progress. With isUpdate false, only
        /// the Success, Warning and Error totals rise, and DetailsUpdated counts as Success: a
        /// batch of 3 Success, 1 DetailsUpdated and 1 Error adds 4 to Success and 1 to Error.
        /// PartiallyCopied, size and progress are not touched in that case.
        /// </summary>
        private void UpdateStatistics(List<TransferredItem> items, bool isUpdate)
        {
            if (isUpdate)
            {
                foreach (var item in items)
                {                        
                    UpdateItemMigrationStatistics(item);                    
                }
            }
            else
            {                
                int success = items.Count(i => i.Status == ItemMigrationStatus.DetailsUpdated || i.Status == ItemMigrationStatus.Success);
                int warning = items.Count(i => i.Status == ItemMigrationStatus.Warning);
                int error = items.Count(i => i.Status == ItemMigrationStatus.Error);

                MigrationConfig.Report.Success += success;
                MigrationConfig.Report.Warning += warning;
                MigrationConfig.Report.Error += error;
            }
        }

        /// <summary>
        /// Derived screens may override this. Messages carrying another screen's ViewModelId are
        /// ignored, so several screens sharing the aggregator do not toggle each other's busy
        /// state.
        /// </summary>
        public virtual void Handle(BusyMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                IsBusy = (message.IsBusy);
                // Null or empty text falls back to a generic wait message.
                BusyMsg = string.IsNullOrEmpty(message.Message) ? "Please wait..." : message.Message;
            }
        }

        /// <summary>
        /// Copies the report counters into the base screen's bound properties. Outside a running
        /// migration, or when there is no report, it does nothing and the last values stay on
        /// screen.
        /// </summary>
        protected void UpdateUI()
        {
            if (IsMigrationInProgress && MigrationConfig.Report != null)
            {
                // Verify runs show the report's site object count; other actions show the number
                // of items processed.
                SiteObjectCount = ActionType == ActionType.Verify ? MigrationConfig.Report.SiteObjectCount : MigrationConfig.Report.ItemsProcessed;
                Success = MigrationConfig.Report.Success;
                Warning = MigrationConfig.Report.Warning;
                Error = MigrationConfig.Report.Error;
                PartiallyCopied = MigrationConfig.Report.PartiallyCopied;
            }
        }

        /// <summary>
        /// Reacts only to device-code Microsoft connections. If the target panel has a connection
        /// with the same DisplayableId selected, the list is reloaded and the selection is set to
        /// the message's connection object. If nothing is selected, the list is only reloaded. A
        /// different selection is left alone.
        /// </summary>
        public void Handle(AutoConnectMicrosoftConnectionMessage message)
        {
            if (message != null && message.MicrosoftConnection != null && message.MicrosoftConnection.AuthenticationType == AuthenticationType.Device)
            {
                if (TargetConnection != null && TargetConnection.SelectedTeamConnection?.DisplayableId == message.MicrosoftConnection.DisplayableId)
                {
                    TargetConnection.LoadConnections();
                    TargetConnection.SelectedTeamConnection = message.MicrosoftConnection;
                }
                else if (TargetConnection != null && TargetConnection.SelectedTeamConnection == null)
                {
                    TargetConnection.LoadConnections();
                }
            }
        }

    }
}
