/*
 * Base screen shared by the Teams migration wizards. It keeps the current screen number, panel
 * visibility flags and the connection, mapping and wizard-info view models that the views bind to.
 * Transferred-item save events are written to migration history by save mode, and updates feed the
 * report counters, the size total and the progress count. After every save the UI is refreshed,
 * even when the save fails. Busy messages from the event aggregator set the busy flag only when
 * their view model id matches this screen's.
 */
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.Teams;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Teams
{
    /// <summary>
    /// Implements IHandle of BusyMessage so that the event aggregator can deliver busy-state
    /// changes to this screen.
    /// </summary>
    public class TeamsMigrationBaseScreen : MigrationBaseScreen, IHandle<BusyMessage>
    {
        /// <summary>
        /// Screen numbers start at 1, so a new wizard opens on its first step.
        /// </summary>
        int currentScreenNumber = 1;
        bool isMigrationInProgress;
        WizardInfoViewModel wizardInfoViewModel;
        TeamsConnectionsControlViewModel targetConnection;
        MappingsViewModel mappingsViewModel;
        /// <summary>
        /// Every panel starts collapsed; only the panels that a screen turns on are shown.
        /// </summary>
        Visibility sourceConnectionsVisibility = Visibility.Collapsed;
        Visibility sourceExplorerVisibility = Visibility.Collapsed;
        Visibility targetConnectionsVisibility = Visibility.Collapsed;
        Visibility targetExplorerVisibility = Visibility.Collapsed;
        Visibility configurationsVisibility = Visibility.Collapsed;
        Visibility mappingsVisibility = Visibility.Collapsed;
        Visibility gobalSettingsVisibility = Visibility.Collapsed;
        Visibility reviewScreenVisibility = Visibility.Collapsed;

        public override bool IsMigrationInProgress { get => isMigrationInProgress; set { isMigrationInProgress = value; NotifyOfPropertyChange(() => IsMigrationInProgress); } }

        public WizardInfoViewModel WizardInfoViewModel { get => wizardInfoViewModel; set { wizardInfoViewModel = value; NotifyOfPropertyChange(() => WizardInfoViewModel); } }

        public TeamsConnectionsControlViewModel TargetConnection
        {
            get => targetConnection;
            set
            {
                targetConnection = value;
                NotifyOfPropertyChange(() => TargetConnection);
            }
        }

        public MappingsViewModel MappingsViewModel
        {
            get => mappingsViewModel;
            set
            {
                mappingsViewModel = value;
                NotifyOfPropertyChange(() => MappingsViewModel);
            }
        }

        public int CurrentScreenNumber { get => currentScreenNumber; set { currentScreenNumber = value; NotifyOfPropertyChange(() => CurrentScreenNumber); } }

        public Visibility SourceConnectionsVisibility { get => sourceConnectionsVisibility; set { sourceConnectionsVisibility = value; NotifyOfPropertyChange(() => SourceConnectionsVisibility); } }

        public Visibility SourceExplorerVisibility { get => sourceExplorerVisibility; set { sourceExplorerVisibility = value; NotifyOfPropertyChange(() => SourceExplorerVisibility); } }

        public Visibility TargetConnectionsVisibility { get => targetConnectionsVisibility; set { targetConnectionsVisibility = value; NotifyOfPropertyChange(() => TargetConnectionsVisibility); } }

        public Visibility TargetExplorerVisibility { get => targetExplorerVisibility; set { targetExplorerVisibility = value; NotifyOfPropertyChange(() => TargetExplorerVisibility); } }

        public Visibility ConfigurationsVisibility { get => configurationsVisibility; set { configurationsVisibility = value; NotifyOfPropertyChange(() => ConfigurationsVisibility); } }

        public Visibility MappingsVisibility { get => mappingsVisibility; set { mappingsVisibility = value; NotifyOfPropertyChange(() => MappingsVisibility); } }

        public Visibility GlobalSettingsVisibility { get => gobalSettingsVisibility; set { gobalSettingsVisibility = value; NotifyOfPropertyChange(() => GlobalSettingsVisibility); } }

        public Visibility ReviewScreenVisibility { get => reviewScreenVisibility; set { reviewScreenVisibility = value; NotifyOfPropertyChange(() => ReviewScreenVisibility); } }

        public TeamsMigrationBaseScreen(ILifetimeScope scope,
            IConnectionManager connectionManager,
            IEventAggregator eventAggregator,
            IMetroDialogManager metroDialogManager,
            IMigrationHistoryManager migrationHistoryManager
            ) : base(scope, connectionManager, metroDialogManager, migrationHistoryManager, eventAggregator)
        {
            // Subscribing registers this instance, which is how Handle starts to receive
            // BusyMessage events.
            EventAggregator.Subscribe(this);
        }

        /// <summary>
        /// Picks a single-item or batch path for each save mode, according to whether Items is
        /// null. Only Update and InsertAndUpdate change the report statistics; a plain Insert only
        /// persists.
        /// </summary>
        protected override async Task SaveQueuedTransferredItem(TransferredItemSaveEventArgs e)
        {
            try
            {
                switch (e.SaveMode)
                {
                    case SaveMode.Insert:
                        if (e.Items == null)
                        {
                            // Single items are stamped with the report id as their session id
                            // before saving. Batch items are not stamped here, and neither is the
                            // single item in InsertAndUpdate.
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
                            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Item, e.Item.ItemId);
                            // The record is updated first and counted afterwards, so a failed
                            // update throws before the counters change.
                            UpdateItemMigrationStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Items);
                            UpdateStatistics(e.Items, true);
                        }
                        break;
                    case SaveMode.InsertAndUpdate:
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
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failed save never reaches the event
                // raiser and the migration goes on.
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                // Runs whether the save succeeded or threw, so the UI always reflects whatever
                // counters changed before a failure.
                UpdateUI();
            }
        }

        /// <summary>
        /// Adds one item's outcome to the report. Sizes are bytes turned into megabytes: 5,242,880
        /// bytes adds 5,242,880 / 1024 / 1024 = 5.0 to Report.Size.
        /// </summary>
        void UpdateItemMigrationStatistics(TransferredItem item)
        {
            switch (item.Status)
            {
                case ItemMigrationStatus.Success:
                    MigrationConfig.Report.Success++;
                    MigrationConfig.Report.Size += ((double)item.Size / 1024 / 1024);
                    UpdateDataConsumed(item.Size);
                    break;
                case ItemMigrationStatus.PartialSuccess:
                    MigrationConfig.Report.PartiallyCopied++;
                    MigrationConfig.Report.Size += ((double)item.Size / 1024 / 1024);
                    UpdateDataConsumed(item.Size);
                    break;
                case ItemMigrationStatus.Warning:
                    MigrationConfig.Report.Warning++;
                    // Warning and Error outcomes give CancelIfRequested a chance to stop the
                    // migration for that status.
                    CancelIfRequested(ItemMigrationStatus.Warning);
                    break;
                case ItemMigrationStatus.Validated:
                    // Validated items count as successes, but they add no size and no data
                    // consumed.
                    MigrationConfig.Report.Success++;
                    break;
                case ItemMigrationStatus.Error:
                    MigrationConfig.Report.Error++;
                    CancelIfRequested(ItemMigrationStatus.Error);
                    break;
                case ItemMigrationStatus.Skip:
                // Skipped and unrecognised statuses change no counter, yet they still reach the
                // progress check below.
                default:
                    break;
            }

            // Progress goes up for any status unless the item marks a folder that exceeded the
            // depth limit or has CanIncrementProgressBar cleared.
            if (item.SPObject != SharePointSiteObject.Folder_Depth_Exceeded && item.CanIncrementProgressBar)
                ListItemsMigrated += 1;
        }

        /// <summary>
        /// With isUpdate true, each item goes through the full per-item accounting. With false,
        /// only the Success, Warning and Error totals change; size, partial copies, cancellation
        /// and progress are untouched.
        /// </summary>
        void UpdateStatistics(List<TransferredItem> items, bool isUpdate)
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
                // Validated items are counted with successes here too, matching the per-item path;
                // PartialSuccess is not counted in this branch.
                int success = items.Count(i => i.Status == ItemMigrationStatus.Success || i.Status == ItemMigrationStatus.Validated);
                int warning = items.Count(i => i.Status == ItemMigrationStatus.Warning);
                int error = items.Count(i => i.Status == ItemMigrationStatus.Error);

                MigrationConfig.Report.Success += success;
                MigrationConfig.Report.Warning += warning;
                MigrationConfig.Report.Error += error;
            }                         
        }

        /// <summary>
        /// Busy messages are meant for one screen, and the id check keeps another wizard's message
        /// from toggling this screen's busy state; a null message is ignored.
        /// </summary>
        public void Handle(BusyMessage message)
        {
            if (message != null && ViewModelId == message.ViewModelId)
            {
                IsBusy = message.IsBusy;
            }
        }
    }
}
