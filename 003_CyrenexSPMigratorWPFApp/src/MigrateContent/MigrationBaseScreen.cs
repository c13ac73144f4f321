using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.Services.Templates;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Inventory;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications.NotificationManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Base of every migration screen (SharePoint, imports, exports, Teams). Each screen owns one
    /// run configuration (MigrationConfig) and a container scope begun for it, in which the
    /// MigrationConfigPackage is registered and the IMigrationBaseFactory resolved, so every
    /// migrator the screen asks the factory for works on this screen's run. While a migration runs
    /// the screen drains the run's report rows (MigrationConfig.TransferredItems) into the history
    /// store (StartListening), tallies them on the report and, at the end, tells the user.
    /// </summary>
    public partial class MigrationBaseScreen : Screen
    {
        /// <summary>Below this much free space (bytes) on the data drive a run is warned of and stopped.</summary>
        private const long LowDiskSpaceThreshold = 500L * 1024 * 1024;

        private bool isBusy;
        private bool isMigrationInProgress;
        // No run yet (InProgress is the enum's first value): the screens' connection pickers work only outside a run.
        private MigrationStatus migrationStatus = MigrationStatus.NotSet;
        private string tabToolTip;
        private long dataConsumed;

        public MigrationBaseScreen(ILifetimeScope scope, IConnectionManager connectionManager, IMetroDialogManager dialogManager,
            IMigrationHistoryManager migrationHistoryManager, IEventAggregator eventAggregator)
        {
            ViewModelId = Guid.NewGuid();
            ConnectionManager = connectionManager;
            DialogManager = dialogManager;
            MigrationHistoryManager = migrationHistoryManager;
            EventAggregator = eventAggregator;

            // The screen follows its runs: the services hand it progress and failures of an action
            // as a whole (MigrationExceptionCaught opens the failure dialog).
            MigrationConfig = new MigrationConfigPackage
            {
                Id = ViewModelId,
                Logger = new SKLogger(ViewModelId),
                Notifier = this
            };
            // The run's own scope: the config is registered in it, so the factory resolved there
            // (and every migrator it gives out) works with this screen's run.
            Scope = scope.BeginLifetimeScope(builder => builder.RegisterInstance(MigrationConfig).AsSelf().ExternallyOwned());
            MigrationConfig.Scope = Scope;
            MigrationBaseFactory = Scope.Resolve<IMigrationBaseFactory>();
            MigrationBaseFactory.MigrationConfig = MigrationConfig;
            CancelSource = new CancellationTokenSource();
        }

        public MigrationBaseScreen(ILifetimeScope scope, IConnectionManager connectionManager, ITemporaryConnectionManager temporaryConnectionManager,
            IMetroDialogManager dialogManager, IMigrationHistoryManager migrationHistoryManager, IEventAggregator eventAggregator,
            IResourceExplorerBase resourceExplorerBase)
            : this(scope, connectionManager, dialogManager, migrationHistoryManager, eventAggregator)
        {
            TemporaryConnectionManager = temporaryConnectionManager;
            ResourceExplorerBase = resourceExplorerBase;
            if (resourceExplorerBase != null)
            {
                // The explorer loads resources through this run's factory and config.
                resourceExplorerBase.MigrationConfig = MigrationConfig;
                resourceExplorerBase.MigrationBaseFactory = MigrationBaseFactory;
            }
        }

        #region Services

        /// <summary>The container scope begun for this screen's run; disposed with the screen.</summary>
        protected ILifetimeScope Scope { get; }

        public MigrationConfigPackage MigrationConfig { get; set; }

        public IMigrationBaseFactory MigrationBaseFactory { get; set; }

        protected IConnectionManager ConnectionManager { get; }

        protected ITemporaryConnectionManager TemporaryConnectionManager { get; }

        public IResourceExplorerBase ResourceExplorerBase { get; set; }

        public IEventAggregator EventAggregator { get; set; }

        public IMetroDialogManager DialogManager { get; set; }

        public IMigrationHistoryManager MigrationHistoryManager { get; set; }

        /// <summary>Builds a SharePoint data provider for a connection and site URL; the caller disposes it.</summary>
        protected Func<Connection, string, IMigrationBaseFactory, ISPDataProvider> SPContentFactory = (connection, siteUrl, factory) => new SPDataProvider(connection, siteUrl, factory);

        #endregion

        #region State

        /// <summary>Identifies this screen in the messages every screen receives.</summary>
        public Guid ViewModelId { get; }

        public bool IsBusy
        {
            get => isBusy;
            set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); }
        }

        public virtual bool IsMigrationInProgress
        {
            get => isMigrationInProgress;
            set { isMigrationInProgress = value; NotifyOfPropertyChange(() => IsMigrationInProgress); }
        }

        public string TabToolTip
        {
            get => tabToolTip;
            set { tabToolTip = value; NotifyOfPropertyChange(() => TabToolTip); }
        }

        public MigrationModule MigrationModule { get; set; }

        public MigrationStatus MigrationStatus
        {
            get => migrationStatus;
            set { migrationStatus = value; NotifyOfPropertyChange(() => MigrationStatus); }
        }

        public ActionType ActionType { get; set; }

        /// <summary>The report of the session last saved by this screen.</summary>
        public MigrationReport CurrentMigrationSession { get; set; }

        /// <summary>Cancels the running migration; a new one is made for each run.</summary>
        public CancellationTokenSource CancelSource { get; set; }

        /// <summary>The listener draining the report queue (StartListening) of the running migration.</summary>
        protected Task BlockingCollectionHandle { get; set; } = Task.CompletedTask;

        public bool IsTurbo { get; set; }

        public bool HasAzureConection { get; set; }

        public SKSiteTemplateMappings SiteTemplateMappings { get; set; }

        public List<SKPeopleOrGroupInfo> PeopleOrGroupMappings { get; set; }

        public List<SKPermission> PermisssionLevelMappings { get; set; }

        /// <summary>Guards against a second popup opening while one is shown.</summary>
        public bool IsAlreadyOpnedPopup { get; set; }

        /// <summary>The run was cancelled because an item's warning or error asked for it (CancelIfRequested).</summary>
        public bool IsCancelledByBehaviour { get; set; }

        public bool IsCancellationInProgress { get; set; }

        /// <summary>A post-migration check started on its own after a run (StartPostCheckMigrationMessage).</summary>
        public bool IsAutoPostMigration { get; set; }

        /// <summary>The report rows are inventory rows (StartInventoryListening) rather than migrated items.</summary>
        public bool IsInventoryStatistics { get; set; }

        /// <summary>The data drive ran short of space during the run; its report ends as such.</summary>
        public bool IsDataLow { get; set; }

        public int ListItemsMigrated { get; set; }

        #endregion

        #region Migration run

        /// <summary>
        /// Readies the screen for a new run: a fresh cancellation source, cleared flags and tallies,
        /// the config bound to this screen's module.
        /// </summary>
        protected void PrepareForMigration()
        {
            CancelSource = new CancellationTokenSource();
            MigrationConfig.CancellationToken = CancelSource.Token;
            MigrationConfig.cts = CancelSource;
            MigrationConfig.MigrationModule = MigrationModule;
            MigrationConfig.ProcessedObjects.Clear();
            IsCancelledByBehaviour = IsCancellationInProgress = IsDataLow = false;
            ListItemsMigrated = 0;
            dataConsumed = 0;
            MigrationStatus = MigrationStatus.InProgress;
            IsMigrationInProgress = true;
        }

        /// <summary>
        /// Saves the run's report rows as they are queued, until the queue is closed
        /// (MigrationConfig.FinishAddItems) and emptied.
        /// </summary>
        protected async Task StartListening()
        {
            foreach (var e in MigrationConfig.TransferredItems.GetConsumingEnumerable())
            {
                // A pre-check fills the queue with inventory rows too (both listeners drain it).
                if (e.InventoryItem != null)
                    await SaveQueuedInventoryRow(e);
                else
                    await SaveQueuedTransferredItem(e);
            }
        }

        /// <summary>
        /// Saves the run's inventory rows as they are queued: inventory runs report what they found
        /// rather than what they copied, so the rows are stored as inventory items.
        /// </summary>
        protected async Task StartInventoryListening()
        {
            IsInventoryStatistics = true;
            foreach (var e in MigrationConfig.TransferredItems.GetConsumingEnumerable())
            {
                // During a pre-check the checked items' rows share this queue with StartListening.
                if (e.InventoryItem != null || (ActionType == ActionType.PreCheck && (e.Item != null || e.Items != null)))
                {
                    if (e.InventoryItem != null)
                        await SaveQueuedInventoryRow(e);
                    else
                        await SaveQueuedTransferredItem(e);
                    continue;
                }
                try
                {
                    if (e.Items != null)
                        await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.Items);
                    else if (e.Item != null)
                        await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.Item);
                    if (MigrationConfig.Report != null)
                        MigrationConfig.Report.ItemCount += e.Items?.Count ?? 1;
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger?.LogException(ex);
                }
            }
        }

        /// <summary>Stores one queued file system or cloud inventory row with the report's id.</summary>
        private async Task SaveQueuedInventoryRow(TransferredItemSaveEventArgs e)
        {
            try
            {
                e.InventoryItem.SessionId = e.InventoryItem.SessionId ?? e.ReportId;
                await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.InventoryItem);
                if (MigrationConfig.Report != null)
                    MigrationConfig.Report.ItemCount++;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger?.LogException(ex);
            }
        }

        /// <summary>
        /// Saves the run's SharePoint inventory rows as they are queued, until the queue is closed
        /// (MigrationConfig.SPInventoryItems.CompleteAdding) and emptied.
        /// </summary>
        protected async Task StartSPInventoryListening()
        {
            foreach (var e in MigrationConfig.SPInventoryItems.GetConsumingEnumerable())
                await SaveQueuedInventoryItem(e);
        }

        /// <summary>
        /// Stores one queued SharePoint inventory row (or batch) with the report's id; screens that
        /// keep tallies of their own override it. A failed save is logged and the queue goes on.
        /// </summary>
        protected virtual async Task SaveQueuedInventoryItem(InventoryItemSaveEventArgs<SPInventoryItem> e)
        {
            try
            {
                if (e.Items != null)
                    await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.Items);
                else if (e.Item != null)
                {
                    e.Item.SessionId = e.Item.SessionId ?? e.ReportId;
                    await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.Item);
                }
                if (MigrationConfig.Report != null)
                    MigrationConfig.Report.ItemCount += e.Items?.Count ?? 1;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger?.LogException(ex);
            }
        }

        /// <summary>
        /// Stores one queued row: a first save is inserted; a row's final state (UPDATE, Save,
        /// Append, Silent) replaces the stored row. Every save after the first adds its outcome to the
        /// report's tallies; an export's rows count when they are final. A failed save is logged
        /// and the queue goes on.
        /// </summary>
        protected virtual async Task SaveQueuedTransferredItem(TransferredItemSaveEventArgs e)
        {
            try
            {
                var items = e.Items ?? new List<TransferredItem> { e.Item };
                foreach (var item in items)
                    if (item.SessionId == null)
                        item.SessionId = e.ReportId;

                if (e.SaveMode == SaveMode.UPDATE || e.SaveMode == SaveMode.Save || e.SaveMode == SaveMode.Append || e.SaveMode == SaveMode.Silent)
                {
                    foreach (var item in items)
                        await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(item, item.ItemId);
                }
                else
                {
                    await MigrationHistoryManager.SaveTransferredItemDetailsAsync(items);
                }
                // An export sends each row once, in its final state (INSERT); a file or folder it
                // announces first (UPDATE) ends with its outcome (Silent).
                if (ActionType == ActionType.Export ? e.SaveMode != SaveMode.UPDATE : e.SaveMode != SaveMode.INSERT)
                    foreach (var item in items)
                        CountItem(item);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger?.LogException(ex);
            }
        }

        /// <summary>Adds one finished row to the report's tallies.</summary>
        private void CountItem(TransferredItem item)
        {
            var report = MigrationConfig.Report;
            if (report == null)
                return;
            report.ItemsProcessed++;
            switch (item.Status)
            {
                case ItemMigrationStatus.Success:
                    report.Success++;
                    report.Size += item.Size / 1024 / 1024;
                    UpdateDataConsumed(item.Size);
                    break;
                case ItemMigrationStatus.Warning:
                    report.Warning++;
                    CancelIfRequested(ItemMigrationStatus.Warning);
                    break;
                case ItemMigrationStatus.Failed:
                    report.Error++;
                    CancelIfRequested(ItemMigrationStatus.Failed);
                    break;
            }
        }

        /// <summary>
        /// Called for each warning or error row; a screen whose options say "stop on warning/error"
        /// cancels the run here. The base goes on.
        /// </summary>
        public virtual void CancelIfRequested(ItemMigrationStatus status)
        {
        }

        /// <summary>
        /// Adds the bytes a run wrote to its tally; when the data drive's free space falls below the
        /// threshold the run is marked short of space and cancelled.
        /// </summary>
        protected void UpdateDataConsumed(double size)
        {
            dataConsumed += (long)size;
            if (!IsDataLow && GetFreeDiskSpace() < LowDiskSpaceThreshold)
            {
                IsDataLow = true;
                MigrationConfig.Logger?.LogError($"Low disk space after {dataConsumed} bytes migrated: the migration is stopped.");
                if (!CancelSource.IsCancellationRequested)
                    CancelSource.Cancel();
            }
        }

        /// <summary>Free bytes on the drive the program keeps its data (logs, history) on.</summary>
        private static long GetFreeDiskSpace()
        {
            try
            {
                var root = Path.GetPathRoot(Path.GetFullPath(SKLogger.LogFolder));
                return new DriveInfo(root).AvailableFreeSpace;
            }
            catch (Exception)
            {
                return long.MaxValue;
            }
        }

        /// <summary>
        /// Warns when the data drive is short of space. True when the run may go on: there is room,
        /// or the user chose to proceed anyway.
        /// </summary>
        protected async Task<bool> CheckAndShowLowDiskSpaceWarningDialog()
        {
            if (GetFreeDiskSpace() >= LowDiskSpaceThreshold)
                return true;
            var result = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel("Low disk space",
                "The drive that holds the migration logs and reports is almost full. The migration may stop when it runs out of space.",
                "Proceed anyway", DialogButtons.Confirmation, 120), this);
            return result == MetroDialogResult.Ok;
        }

        /// <summary>
        /// Completes the source and target connections' root site URLs (scheme and host of the
        /// site) where they are not known, before the run keys its mappings and requests by them.
        /// </summary>
        protected Task SetRootSiteUrl()
        {
            return Task.Run(() =>
            {
                foreach (var connection in new[] { MigrationConfig.SourceConnection, MigrationConfig.DestinationConnection })
                {
                    if (connection != null && string.IsNullOrEmpty(connection.RootSiteUrl)
                        && Uri.TryCreate(connection.SiteUrl, UriKind.Absolute, out var siteUri))
                        connection.RootSiteUrl = siteUri.GetLeftPart(UriPartial.Authority);
                }
            });
        }

        /// <summary>
        /// Takes the run's outcome from its report: errors make it failed, a cancel cancelled,
        /// otherwise completed (with warnings or errors when there were some).
        /// </summary>
        protected void SetMigrationStatusFromConfig()
        {
            var report = MigrationConfig.Report;
            if (CancelSource.IsCancellationRequested)
                MigrationStatus = MigrationStatus.Cancelled;
            else if (report == null)
                return;
            else if (report.Error > 0 && report.Success == 0 && report.Warning == 0)
                MigrationStatus = MigrationStatus.Failed;
            else if (report.Error > 0)
                MigrationStatus = MigrationStatus.CompletedWithErrors;
            else if (report.Warning > 0)
                MigrationStatus = MigrationStatus.CompletedWithWarnings;
            else
                MigrationStatus = MigrationStatus.Completed;
        }

        /// <summary>Marks the stored rows still in progress of a cancelled run as cancelled.</summary>
        protected async Task CnvrtStartedToCancel()
        {
            if (MigrationConfig.Report == null)
                return;
            try
            {
                var started = await MigrationHistoryManager.GetAllTransferredItemDetailsAsync(MigrationConfig.Report.Id, ItemMigrationStatus.Migrating);
                foreach (var item in started)
                    item.Status = ItemMigrationStatus.Cancelled;
                if (started.Count > 0)
                    await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(started);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger?.LogException(ex);
            }
        }

        /// <summary>
        /// Ends the run on the screen: the report gets its end time and conclusion, the screen is
        /// free again, and a notification tells the user how the run ended.
        /// </summary>
        protected void NotifyMigrationCompleted()
        {
            IsMigrationInProgress = false;
            IsBusy = false;
            var report = MigrationConfig.Report;
            if (report != null)
            {
                report.EndTime = DateTime.Now;
                if (report.Status == MigrationConclusion.InProgress)
                    report.Status = ToConclusion(MigrationStatus);
                // The alert rules watching this run's type and outcome get its summary by mail.
                Task.Run(() => new MigrationAlertSender(IoC.Get<IAlertManager>()).SendAlerts(report))
                    .ContinueWith(t => MigrationConfig.Logger?.LogException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
            try
            {
                var notificationManager = IoC.Get<INotificationManager>();
                notificationManager?.NotifyToast(new Notification
                {
                    Id = Guid.NewGuid(),
                    Title = DisplayName,
                    Message = report == null ? $"Migration {MigrationStatus}"
                        : $"Migration {report.Status}: {report.Success} succeeded, {report.Warning} warnings, {report.Error} errors.",
                    NotificationType = MigrationStatus == MigrationStatus.Failed ? NotificationType.Error : NotificationType.Information,
                    ModuleType = NotificationModuleType.Migration
                });
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger?.LogException(ex);
            }
        }

        private static MigrationConclusion ToConclusion(MigrationStatus status)
        {
            switch (status)
            {
                case MigrationStatus.Cancelled: return MigrationConclusion.Cancelled;
                case MigrationStatus.Failed: return MigrationConclusion.Failed;
                case MigrationStatus.CompletedWithErrors: return MigrationConclusion.CompletedWithErrors;
                case MigrationStatus.CompletedWithWarnings: return MigrationConclusion.CompletedWithWarnings;
                default: return MigrationConclusion.Completed;
            }
        }

        #endregion

        #region Closing

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close)
            {
                ReleaseMigrationResources();
                ReleaseResources();
            }
        }

        /// <summary>What the last run held: mappings and the report.</summary>
        protected virtual void ReleaseMigrationResources()
        {
            SiteTemplateMappings = null;
            PeopleOrGroupMappings = null;
            PermisssionLevelMappings = null;
            CurrentMigrationSession = null;
        }

        /// <summary>What the screen holds: its subscriptions and its run scope.</summary>
        protected virtual void ReleaseResources()
        {
            EventAggregator?.Unsubscribe(this);
            CancelSource?.Dispose();
            Scope?.Dispose();
        }

        #endregion
    }
}
