#region namespace

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Caliburn.Micro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Extensions;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Helper.Notification;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.FileSystem;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Common;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Export;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.Reporting;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent;
using Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams;
using SlackMigrationInfo = Cyrenex.SPMigrator.Teams.Helper.SlackMigrationInfo;
using SKModelConstant = Cyrenex.SPMigrator.SKModels.SKConstant;
using SPMigrator = Cyrenex.SPMigrator.Teams;
using MessageType = Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.WPF.App.Teams;

#endregion

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Screen for one scheduled job. It works on the job state it inherits (ScheduledItem,
    /// ScheduledConfig, MigrationConfig, CancelSource and the status counters). As INotifier it
    /// receives progress and exception callbacks once PrepareMigrationConfig registers it as
    /// MigrationConfig.Notifier. As a CloseDialogMessage handler it collapses its own completion
    /// and failure dialogs.
    /// </summary>
    public class ScheduledMigrationViewModel : ScheduledBaseScreen, INotifier, IHandle<CloseDialogMessage>
    {
        #region Internal methods

        /// <summary>
        /// Single IncrementalUpdate rows waiting to be saved as one batch. Only StartListening adds
        /// to this list, and SaveToSql puts a new list in its place each time it sends a batch.
        /// </summary>
        private List<TransferredItem> updateItems = new List<TransferredItem>();
        /// <summary>
        /// Single CreateAndIncrement rows waiting to be saved together. They are buffered and
        /// swapped out in the same way as updateItems.
        /// </summary>
        private List<TransferredItem> createWithIncrements = new List<TransferredItem>();
        /// <summary>
        /// Flat list of file and folder nodes handed to the file system importer. GetFileSystemTree
        /// and IterateFileSystemFolders append to it in walk order, so each folder's row comes
        /// before the rows found inside it. ImportFSContentRowAsync replaces it for each
        /// configuration row.
        /// </summary>
        private List<SKFileSystemTree> FileSystemTree = new List<SKFileSystemTree>();

        #endregion

        #region public properties

        /// <summary>
        /// Nodes for the job's selected lists or webs. Only GetScheduledSharePointObjects sets it,
        /// so for other modules it keeps its initial null.
        /// </summary>
        private BindableCollection<object> _selectedResources;

        public BindableCollection<object> SelectedResources
        {
            get => _selectedResources;
            set
            {
                _selectedResources = value;
                NotifyOfPropertyChange(() => SelectedResources);
            }
        }

        private string _title;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        /// <summary>
        /// Report explorer for the session this run writes. It is created in the constructor,
        /// re-pointed by activation and GenerateReport, and cleared when the screen closes.
        /// </summary>
        private MigrationSessionDetailsViewModel _sessionDetailsExplorer;

        public MigrationSessionDetailsViewModel SessionDetailsExplorer
        {
            get => _sessionDetailsExplorer;
            set
            {
                _sessionDetailsExplorer = value;
                NotifyOfPropertyChange(() => SessionDetailsExplorer);
            }
        }

        #endregion

        #region private properties

        /// <summary>
        /// Refreshes the cookies of a connection. Start methods that reach SharePoint replace their
        /// connections with its result before any migrator runs.
        /// </summary>
        private ConnectionCookieHelper CookieHelper { get; set; }

        /// <summary>
        /// Copy options read by CancelIfRequested for modules outside the SharePoint and Excel
        /// ones, and by the file system walk for its date filter. Each Start method that needs it
        /// sets it only after the report is created.
        /// </summary>
        private MessageType.ContentMigrationTemplateMessage         CMTemplateMessage      { get; set; }

        /// <summary>
        /// Set only by StartImportFromExcel. CancelIfRequested reads its silent-mode behaviour when
        /// the module is ImportFromExcel.
        /// </summary>
        private MessageType.ImportExcelOptionsMessage               ImportExcelOptionsMessage { get; set; }

        Guid sessionId;
        /// <summary>
        /// Kept equal to the explorer's session id. Activation and GenerateReport both assign it,
        /// and the latter uses the id of the newly saved report.
        /// </summary>
        public Guid SessionId
        {
            get => sessionId;
            set
            {
                sessionId = value;
                NotifyOfPropertyChange(() => SessionId);
            }
        }

        int selectedTabIndex;

        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                // The refresh for index 1 happens before the new index is stored and announced.
                // Any other index only stores the value.
                if (value == 1 && SessionDetailsExplorer != null)
                {
                    //refresh if user checks report tab
                    SessionDetailsExplorer.RefreshReport();
                }

                selectedTabIndex = value;
                NotifyOfPropertyChange(() => SelectedTabIndex);
            }
        }
        #endregion
        #region ctor

        /// <summary>
        /// Builds the helpers that depend on the base class's factory and event aggregator, hooks
        /// activation, and creates the session explorer. ConductWith ties the explorer's activation
        /// and deactivation to this screen's own.
        /// </summary>
        public ScheduledMigrationViewModel(ILifetimeScope scope, IMigrationHistoryManager historymanager, IEventAggregator eventAggregator, IMetroDialogManager metroDialogManager) 
            : base(scope, historymanager,eventAggregator, metroDialogManager)
        {
            CookieHelper = new ConnectionCookieHelper(MigrationBaseFactory);
            this.Activated += ScheduledMigration_Activated;
            SessionDetailsExplorer = new MigrationSessionDetailsViewModel(MigrationHistoryManager,EventAggregator);
            SessionDetailsExplorer.ConductWith(this);
        }


        #endregion
        #region Internal methods

        /// <summary>
        /// Only a real close tears down state; a plain deactivation keeps the run's config and
        /// explorer. Unsubscribe runs before EventAggregator is cleared because it needs that
        /// reference. After a close, any code that uses MigrationConfig or EventAggregator finds
        /// null. The base class is informed in both cases.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                MigrationConfig = null;
                SessionDetailsExplorer = null;
                EventAggregator.Unsubscribe(this);
                EventAggregator = null;
                Dispose();
            }

            base.OnDeactivate(close);
        }

        /// <summary>
        /// Adds a byte count to the report size in megabytes; for example, 5,242,880 bytes adds 5.
        /// UpdateDataConsumed gets the raw bytes on a thread pool task that is not awaited, so this
        /// method returns before that task finishes.
        /// </summary>
        public void ItemSizeUpdate(double itemSize)
        {
            MigrationConfig.Report.Size += itemSize / 1024 / 1024;
            //Update no.of Datas Consumed
            Task.Run(() => UpdateDataConsumed(itemSize));
        }

        #endregion

        #region View Events
        /// <summary>
        /// Points the explorer at this job's report each time the screen activates. It uses the
        /// job's own ReportId when no history row is loaded, and the history row's ReportId
        /// otherwise. Session details are fetched only while a run is in progress.
        /// </summary>
        private async void ScheduledMigration_Activated(object sender, ActivationEventArgs e)
        {
            if (CurrentSession != null)
                SessionDetailsExplorer.MigrationSessionReport = CurrentSession;

            if (ScheduledHistory == null)
                SessionDetailsExplorer.SessionId = ScheduledItem.ReportId;
            else
                SessionDetailsExplorer.SessionId = ScheduledHistory.ReportId;

            //The session id is user for exporting and Sender in SharepointLocation
            SessionId = SessionDetailsExplorer.SessionId;

            if (IsMigrationInProgress)
            {
                await SessionDetailsExplorer.PopulateSessionDetailsAsync();
            }
        }

        /// <summary>
        /// LoadSessionDetails is async void and not awaited, so it runs alongside the two awaited
        /// loads. The master job lookup waits until the SharePoint objects are loaded.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            
            //For StatusBar
            LoadSessionDetails();
            await GetScheduledSharePointObjects(ScheduledItem);
            await GetScheduledMasterJobIdAsync();
        }



        #endregion

        #region Migration Methods
        /// <summary>
        /// Runs on a thread pool task for the whole run and is the only consumer of
        /// MigrationConfig.TransferredItems. Single IncrementalUpdate and CreateAndIncrement rows
        /// are buffered and saved twenty at a time. Every other event, ready-made batches included,
        /// is saved at once, so it can reach storage before rows that were buffered earlier.
        /// </summary>
        private async Task StartListening()
        {
            try
            {
                foreach (TransferredItemSaveEventArgs transferredItem in MigrationConfig.TransferredItems.GetConsumingEnumerable())
                {
                    if (transferredItem.SaveMode == SaveMode.IncrementalUpdate
                        && transferredItem.Items == null)
                    {
                        updateItems.Add(transferredItem.Item);
                        // Twenty is the batch size. For example, 45 buffered update rows go out as
                        // 20 and 20 during the loop, and the last 5 are sent after the loop ends.
                        if (updateItems.Count == 20) await SaveToSql(SaveMode.IncrementalUpdate);
                    }
                    else if (transferredItem.SaveMode == SaveMode.CreateAndIncrement     
                             && transferredItem.Items == null)
            
                    {
                        // Buffered rows are stamped with the current session id here, because the
                        // batch branch of SaveQueuedTransferredItem does not set SessionId on each
                        // item.
                        transferredItem.Item.SessionId = CurrentSession.Id;
                        createWithIncrements.Add(transferredItem.Item);
                        if (createWithIncrements.Count == 20) await SaveToSql(SaveMode.CreateAndIncrement);
                    }
                    else
                        await SaveQueuedTransferredItem(transferredItem);
                }
                // The loop only ends when the queue is marked complete, and whatever is left is
                // flushed then. Create-and-increment rows go first, so new rows are stored before
                // the pending updates.
                if (createWithIncrements.Count > 0) await SaveToSql(SaveMode.CreateAndIncrement);
                if (updateItems.Count > 0) await SaveToSql(SaveMode.IncrementalUpdate);
            }
            catch (Exception exception)
            {
                // An exception ends the loop and skips the final flushes. It is only logged, and
                // the task completes normally, so the Start methods that await it carry on.
                MigrationConfig.Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Hands the current buffer for the given mode to SaveQueuedTransferredItem as one batch
        /// stamped with the report id. The field gets a fresh list before the save is awaited, so
        /// buffering continues into that new list. Other modes do nothing here.
        /// </summary>
        private async Task SaveToSql(SaveMode saveMode)
        {
            switch (saveMode)
            {
                case SaveMode.IncrementalUpdate:
                    TransferredItemSaveEventArgs pendingItems = new TransferredItemSaveEventArgs
                    {
                        Items = updateItems,
                        ReportId = MigrationConfig.Report.Id,
                        SaveMode = SaveMode.IncrementalUpdate
                    };
                    updateItems = new List<TransferredItem>();
                    await SaveQueuedTransferredItem(pendingItems);
                    break;
                case SaveMode.CreateAndIncrement:
                    TransferredItemSaveEventArgs pendingCreateItems = new TransferredItemSaveEventArgs
                    {
                        Items = createWithIncrements,
                        ReportId = MigrationConfig.Report.Id,
                        SaveMode = SaveMode.CreateAndIncrement
                    };
                    createWithIncrements = new List<TransferredItem>();
                    await SaveQueuedTransferredItem(pendingCreateItems);
                    break;
            }
        }

        /// <summary>The job is an export: it sends each row once, in its final state (a file or folder announced first ends as Silent).</summary>
        private bool IsExportJob => ScheduledItem.MigrationModule == MigrationModule.ExportToFileSystem || ScheduledItem.MigrationModule == MigrationModule.Export;

        /// <summary>
        /// Stores one event through MigrationHistoryManager and updates the report counters.
        /// SaveMode chooses create or update, and whether Items is set chooses the single or batch
        /// form. CreateAndIncrement always counts, and an update counts except an export's
        /// IncrementalUpdate. A failed save is logged and skips the counters for that event, while
        /// UpdateUI runs in every case.
        /// </summary>
        private async Task SaveQueuedTransferredItem(TransferredItemSaveEventArgs e)
        {
            try
            {
                switch (e.SaveMode)
                {
                    case SaveMode.CreateOnly:
                        // A single create-only item is stored without touching any counter, unless
                        // it is an export's row. Create-only batches feed the statistics.
                        if (e.Items == null)
                        {
                            // A single create-only row takes the event's ReportId as its session.
                            e.Item.SessionId = e.ReportId;
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Item);
                            // An export sends each row once, in its final state.
                            if (IsExportJob)
                                UpdateStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Items);
                            // false selects plain status counting. A created batch adds its
                            // Success, Warning and Error rows, with no sizes, per-object counters
                            // or cancellation check.
                            UpdateStatistics(e.Items, false);
                        }

                        break;
                    case SaveMode.Save:
                    case SaveMode.Append:
                    case SaveMode.Silent:
                    case SaveMode.IncrementalUpdate:
                        // An export's update only announces a file or folder; its outcome comes as Silent.
                        bool counts = !(IsExportJob && e.SaveMode == SaveMode.IncrementalUpdate);
                        if (e.Items == null)
                        {
                            e.Item.SessionId = e.ReportId;
                            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Item, e.Item.ItemId);
                            if (counts) UpdateStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Items);
                            // true sends each row through the single-item counter, so updated rows
                            // add sizes and item counts and can trigger cancellation.
                            if (counts) UpdateStatistics(e.Items, true);
                        }

                        break;
                    case SaveMode.CreateAndIncrement:
                        if (e.Items == null)
                        {
                            // A single create-and-increment row is stamped with the running
                            // report's id rather than the event's ReportId.
                            e.Item.SessionId = MigrationConfig.Report.Id;
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Item);
                            UpdateStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Items);
                            // Batches of this mode come from StartListening, which has already
                            // stamped each row's session, and every row is counted on its own.
                            UpdateStatistics(e.Items, true);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                UpdateUI();
            }
        }

        /// <summary>
        /// Counts a batch either row by row (isUpdate true) or by status totals alone. For example,
        /// with isUpdate false, 3 Success rows, 1 Warning row and 2 PartiallyCopied rows add 3 to
        /// Success and 1 to Warning. The partial rows and the sizes are left out.
        /// </summary>
        private void UpdateStatistics(List<TransferredItem> items, bool isUpdate)
        {
            if (isUpdate)
            {
                foreach (TransferredItem item in items)
                {
                    UpdateStatistics(item);
                }
            }
            else
            {
                int successCount = items.Count(i => i.Status == ItemMigrationStatus.Success);
                int warningCount = items.Count(i => i.Status == ItemMigrationStatus.Warning);
                int errorCount = items.Count(i => i.Status == ItemMigrationStatus.Error);

                MigrationConfig.Report.Success += successCount;
                MigrationConfig.Report.Warning += warningCount;
                MigrationConfig.Report.Error += errorCount;
            }
        }

        /// <summary>
        /// Applies one row to the report counters. User and permission rows change nothing here,
        /// and they do not trigger UpdateUI from this method either.
        /// </summary>
        private void UpdateStatistics(TransferredItem item)
        {
            if (item.SPObject != SharePointSiteObject.UsersAndPermissions)
            {
                switch (item.Status)
                {
                    case ItemMigrationStatus.Success:
                    {
                        switch (item.SPObject)
                        {
                            // Files, folders, pages and wiki pages count as items; every other
                            // object counts as a site object.
                            case SharePointSiteObject.Folder:
                            case SharePointSiteObject.File:
                            case SharePointSiteObject.Page:
                            case SharePointSiteObject.WikiPage:
                            case SharePointSiteObject.ServerRelativeFolder:
                                MigrationConfig.Report.ItemCount++;
                                break;
                            default:
                                MigrationConfig.Report.SiteObjectCount++;
                                break;
                        }

                        // Size is kept in megabytes, so a 3,145,728-byte file adds 3. Unlike
                        // ItemSizeUpdate, this calls UpdateDataConsumed inline with the raw bytes.
                        MigrationConfig.Report.Size += item.Size / 1024 / 1024;
                        UpdateDataConsumed(item.Size);
                        break;
                    }
                    // A partially copied file-like row counts as partial. Any other object in this
                    // state counts as a full site object, and so also in Success below.
                    case ItemMigrationStatus.PartiallyCopied:
                    {
                        switch (item.SPObject)
                        {
                            case SharePointSiteObject.Folder:
                            case SharePointSiteObject.File:
                            case SharePointSiteObject.Page:
                            case SharePointSiteObject.WikiPage:
                            case SharePointSiteObject.ServerRelativeFolder:
                                MigrationConfig.Report.PartiallyCopied++;
                                break;
                            default:
                                MigrationConfig.Report.SiteObjectCount++;
                                break;
                        }

                        MigrationConfig.Report.Size += item.Size / 1024 / 1024;
                        UpdateDataConsumed(item.Size);
                        break;
                    }
                    case ItemMigrationStatus.Warning:
                        MigrationConfig.Report.Warning += 1;
                        // Each warning or error may stop the whole run, depending on the
                        // silent-mode behaviour chosen for the job.
                        CancelIfRequested(ItemMigrationStatus.Warning);
                        break;
                    case ItemMigrationStatus.Error:
                        MigrationConfig.Report.Error += 1;
                        CancelIfRequested(ItemMigrationStatus.Error);
                        break;
                }

                // Success is always rebuilt from the two counters, replacing any value that batch
                // counting added; for example, ItemCount 10 and SiteObjectCount 2 give 12. Rows
                // with other statuses, such as Started, change no counter but still cause this
                // recount.
                MigrationConfig.Report.Success = MigrationConfig.Report.ItemCount + MigrationConfig.Report.SiteObjectCount;
                UpdateUI();
            }
        }

        /// <summary>
        /// Cancels the run the first time a warning or error meets a Cancel behaviour; setting
        /// IsCancelledByBehaviour stops all later checks. Silent content migration never cancels
        /// here. The behaviour comes from MigrationConfig.Template for the SharePoint modules, from
        /// ImportExcelOptionsMessage for Excel import, and from CMTemplateMessage otherwise. A null
        /// Template or CMTemplateMessage compares as not Cancel.
        /// </summary>
        private void CancelIfRequested(ItemMigrationStatus status)
        {
            if (MigrationConfig.MigrationModule == MigrationModule.ContentMigration_Silent)
                return;
            if (!IsCancelledByBehaviour)
            {
                bool isTriggeringCancel = false;
                if ((MigrationConfig.MigrationModule == MigrationModule.SharePointMigration
                     || MigrationConfig.MigrationModule == MigrationModule.ContenetMigrationFromOtherSharePointHosters
                     || MigrationConfig.MigrationModule == MigrationModule.Scheduled_SPMigration)
                    && (MigrationConfig.MigrationModule != MigrationModule.Scheduled
                        || MigrationConfig.ScheduledMigrationModule != MigrationModule.Scheduled_SharePointMigration))
                {
                    isTriggeringCancel = status == ItemMigrationStatus.Error
                        ?  MigrationConfig.Template?.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.Cancel
                        : MigrationConfig.Template?.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.Cancel;
                }
                else if (MigrationConfig.MigrationModule == MigrationModule.ImportFromExcel)
                {
                    isTriggeringCancel = status == ItemMigrationStatus.Error ?  ImportExcelOptionsMessage.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.Cancel
                        : ImportExcelOptionsMessage.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.Cancel;
                }
                else
                {
                    isTriggeringCancel = status == ItemMigrationStatus.Error ? CMTemplateMessage?.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.Cancel
                        : CMTemplateMessage?.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.Cancel;
                }

                if (isTriggeringCancel)
                {
                    // CancelSource's token is MigrationConfig.CancellationToken (set in
                    // PrepareMigrationConfig), so the running migrator can observe it. When an
                    // OperationCanceledException reaches the Start method, the flag set here makes
                    // that method call CnvrtStartedToCancel.
                    CancelSource.Cancel();
                    IsCancellationInProgress = IsCancelledByBehaviour = true;
                }
            }
        }

        /// <summary>
        /// Closes a run that the cancel behaviour stopped. Rows of this report still marked Started
        /// become Cancelled, and one Cancelled row explaining the reason is added. The explanation
        /// row is saved before the changed rows are written back, and it goes straight to
        /// MigrationHistoryManager rather than through the listener, so it moves no counter.
        /// </summary>
        private async Task CnvrtStartedToCancel()
        {
            var sessionReport = await MigrationHistoryManager.GetAllTransferredItemDetailsAsync(MigrationConfig.Report.Id, ItemMigrationStatus.Started);

            foreach (var item in sessionReport)
                item.Status = ItemMigrationStatus.Cancelled;
            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(new TransferredItem
            {
                Status = ItemMigrationStatus.Cancelled,
                Details = "Migration has been cancelled by the system due to the selected error and warning occurrence behavior",
                Action = MigrateAction.Cancel,
                Date = DateTime.Now,
                SessionId = MigrationConfig.Report.Id,
                Title = "Cancelled",
                SPObject = SharePointSiteObject.UsersAndPermissions
            });
            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(sessionReport);
        }

        /// <summary>
        /// CreateOnly saves a new report and passes its id to MigrationConfig.Report, the scheduled
        /// job, the explorer and SessionId. Start methods call it before UpdateScheduledItem, which
        /// needs that id for the history row. Any other mode stamps the end time on both the report
        /// and the job and updates the stored report.
        /// </summary>
        private async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            if (e.SaveMode == SaveMode.CreateOnly)
            {
                // Every new report is saved as SharePointMigration. Start methods for other
                // modules set Report.Module after this call, so the closing update stores their
                // own module.
                e.Report.Module = MigrationModule.SharePointMigration;
                e.Report.CorrelationId = ViewModelId;
                await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                MigrationConfig.Report.Id = e.Report.Id;
                // The job keeps the id of its latest run's report, which the activation handler
                // uses when no history row is loaded.
                ScheduledItem.ReportId = e.Report.Id;
                SessionDetailsExplorer.SessionId = e.Report.Id;
                SessionDetailsExplorer.MigrationSessionReport = e.Report;
                CurrentSession = e.Report;
                SessionId = CurrentSession.Id;
            }
            else
            {
                SessionDetailsExplorer.MigrationSessionReport = e.Report;
                // CompletedOn on the job and Ended on the report get the same timestamp.
                ScheduledItem.CompletedOn = e.Report.Ended = DateTime.Now;
                await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
            }
        }

        /// <inheritdoc />
        /// <summary>
        ///     Used to show progress message
        ///     on the status bar
        /// </summary>
        /// <param name="message"></param>
        public void NotifyProgress(string message)
        {
            ProgressMessage = message;
        }

        /// <summary>
        /// Migrator failures reported through INotifier open the action failure dialog. Handle
        /// collapses it when a matching CloseDialogMessage arrives.
        /// </summary>
        public void MigrationExceptionCaught(GenericExceptionEventArgs e)
        {
            ShowActionFailureDialog(e);
        }

        /// <summary>
        /// Copies the job's saved settings from ScheduledConfig into the shared MigrationConfig and
        /// prepares a fresh report. It must run before the listener starts and before
        /// GenerateReport, since both read MigrationConfig.Report. The turbo flag is written to the
        /// report after InitializeReport, so it lands on the report that call prepares.
        /// </summary>
        private void PrepareMigrationConfig()
        {
            MigrationConfig.IsTurbo = ScheduledConfig.IsTurbo;
            MigrationConfig.CurrentSourceWeb = ScheduledConfig.CurrentSourceWeb;
            MigrationConfig.CurrentDestinationWeb = ScheduledConfig.CurrentDestinationWeb;
            MigrationConfig.Template = ScheduledConfig.Template;
            MigrationConfig.SourceConnection = ScheduledConfig.SourceConnection;
            MigrationConfig.DestinationConnection = ScheduledConfig.DestinationConnection;
            // The token and its source both come from CancelSource, which is what
            // CancelIfRequested cancels.
            MigrationConfig.CancellationToken = CancelSource.Token;
            MigrationConfig.cts = CancelSource;
            MigrationConfig.MigrationModule = ScheduledConfig.MigrationModule;
            MigrationConfig.SubModule = ScheduledConfig.SubModule;
            MigrationConfig.SiteTemplateMappings = ScheduledConfig.SiteTemplateMappings;
            MigrationConfig.PeopleOrGroupMappings = ScheduledConfig.PeopleOrGroupMappings;
            MigrationConfig.PermisssionLevelMappings = ScheduledConfig.PermisssionLevelMappings;
            // The report is initialised as a SharePoint session for every module. Each Start
            // method fills in the module-specific report fields afterwards.
            MigrationConfig.InitializeReport(MigrationSessionType.SharePointMigration);
            MigrationConfig.Report.IsTurboMode = ScheduledConfig.IsTurbo;
            SessionDetailsExplorer.IsTurbo = ScheduledConfig.IsTurbo;
            MigrationConfig.Notifier = this;
        }

        /// <summary>
        /// Stamps the job with this run and opens its history row. A job with a parent (ParentId
        /// above 0) also has its ScheduledDate moved to now. CreateScheduledHistory takes LastRan
        /// as the run's start, so LastRan is set before it is called.
        /// </summary>
        private async Task UpdateScheduledItem()
        {
            if (ScheduledItem.ParentId > 0)
                ScheduledItem.ScheduledDate = DateTime.Now;
            ScheduledItem.LastRan = DateTime.Now;
            await MigrationHistoryManager.UpdateScheduledItemAsync(ScheduledItem);
            ScheduledHistory = await CreateScheduledHistory();
        }

        /// <summary>
        /// Loads the user and group mappings stored for the destination root site, reading them on
        /// the thread pool. The lookup key is the root site URL with a trailing slash appended only
        /// when one is missing, so the forms with and without the slash find the same entry.
        /// Returns null when nothing is stored.
        /// </summary>
        private async Task<List<SKPeopleOrGroupInfo>> GetSavedPeopleOrGroupMappings()
        {
            UsersOrGroupsMappingMessage userOrGrp = await Task.Run(() => MappingsStore.GetSavedMappings<UsersOrGroupsMappingMessage>(SKConstant.UsersOrGroupsPath, $"{DestinationConnection.RootSiteUrl}{(DestinationConnection.RootSiteUrl.EndsWith("/") ? string.Empty : "/")}"));
            return userOrGrp?.UserOrGroupMappings;

        }

        /// <summary>
        /// Looks the master job up at most once per screen. Only Teams module jobs have one, and a
        /// MasterJobId that is already nonzero is kept.
        /// </summary>
        private async Task GetScheduledMasterJobIdAsync()
        {
            if (IsJobBelongsToTeamsModule() && MasterJobId == 0)
            {
                MasterJobId = await MigrationHistoryManager.GetScheduledMasterJobIdAsync($"{ScheduledItem.Id}", ScheduledItem.MigrationModule);
            }
        }

        /// <summary>
        /// True for the five Teams module values, read from the scheduled job itself.
        /// </summary>
        private bool IsJobBelongsToTeamsModule()
        {
            return (ScheduledItem.MigrationModule == MigrationModule.MigrateToTeams_SPToTeams
                || ScheduledItem.MigrationModule == MigrationModule.MigrateToTeams_TeamsToTeams
                || ScheduledItem.MigrationModule == MigrationModule.MigrateToTeams_ContentMigration
                || ScheduledItem.MigrationModule == MigrationModule.MigrateToTeams_SlackContentToTeams)
                || ScheduledItem.MigrationModule == MigrationModule.MigrateToTeams_SlackToTeams;
        }


        #endregion

        #region New Methods
        /// <summary>
        /// Fills the title and, for the history row of a completed run, the counters from its
        /// stored report. The title stays empty for export and generic scheduled jobs, and is left
        /// as it was for objects other than lists and webs. A missing report leaves the counters
        /// untouched, and IsBusy is cleared whether or not anything was loaded.
        /// </summary>
        private async void LoadSessionDetails()
        {
            IsBusy = true;

            if (ScheduledItem.MigrationModule == MigrationModule.Scheduled_ExportFromSharePoint
                || ScheduledItem.MigrationModule == MigrationModule.Scheduled)
                Title = "";
            else
            {
                if (ScheduledItem.SharePointObect == SharePointSiteObject.List)
                    Title = "Migration scheduled for List(s)";
                else if (ScheduledItem.SharePointObect == SharePointSiteObject.Web)
                    Title = "Migration scheduled for Web(s)";
            }

            // Only a finished history row loads stored counters; a new or running one keeps the
            // current values.
            if (ScheduledHistory != null && ScheduledHistory.ScheduledMigrationStatus == ScheduledMigrationStatus.Completed)
            {
                var session = await MigrationHistoryManager.GetMigrationReportAsync(ScheduledHistory.ReportId);
                if (session != null)
                {
                    Success = session.Success;
                    Warning = session.Warning;
                    Error = session.Error;
                    PartiallyCopied = session.PartiallyCopied;

                    CurrentSession = session;

                    PrepareStatus();
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Saves a history row for this run, linked to the job and to the new report. It starts as
        /// InProgress, and its CompletedOn is overwritten when the run ends.
        /// </summary>
        private async Task<ScheduledHistory> CreateScheduledHistory()
        {
            var scheduledHistory = new Services.ScheduledMigration.ScheduledHistory
            {
                ScheduledItemId = ScheduledItem.Id,
                ReportId = MigrationConfig.Report.Id,
                StartedOn = ScheduledItem.LastRan,
                CompletedOn = DateTime.Now,
                ScheduledMigrationStatus = ScheduledMigrationStatus.InProgress
            };
            await MigrationHistoryManager.SaveScheduledHistoryAsync(scheduledHistory);
            return scheduledHistory;
        }

        #endregion
        #region Actions
        /// <summary>
        /// Runs a scheduled SharePoint copy of lists, libraries, webs or site collections. Unlike
        /// the Teams methods, its finally block performs the closing steps inline instead of
        /// calling SetMigrationCompleted. An exception there therefore leaves this method rather
        /// than being logged, and IsBusy is cleared before anything else.
        /// </summary>
        public async Task StartMigration()
        {
            try
            {
                NotifyMigrationStarted();
                PrepareMigrationConfig();
                // The listener starts before the report is saved. Batches read
                // MigrationConfig.Report.Id only when they are sent, and GenerateReport fills that
                // id in.
                BlockingCollectionHandle = Task.Run(StartListening);

                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });

                await UpdateScheduledItem();
                // Both connections get fresh cookies before any migrator opens them.
                MigrationConfig.SourceConnection = await CookieHelper.GetConnectionCookies(MigrationConfig.SourceConnection);
                MigrationConfig.DestinationConnection = await CookieHelper.GetConnectionCookies(MigrationConfig.DestinationConnection);

                // SelectedSourceItems holds a JSON list of strings: list ids for lists and
                // libraries, and URLs for webs and site collections.
                List<string> selectedItems = JsonConvert.DeserializeObject<List<string>>(ScheduledItem.SelectedSourceItems);

                // Any other object type runs no migrator, and the run still ends as Completed.
                switch (ScheduledItem.SharePointObect)
                {
                    case SharePointSiteObject.List:
                    case SharePointSiteObject.Library:
                        using (var listMigrator = MigrationBaseFactory.GetInstance<ISKListMigrator>())
                        {
                            await listMigrator.StartListMigration(selectedItems);
                        }
                        break;
                    case SharePointSiteObject.Web:
                        using (var webMigrator = MigrationBaseFactory.GetInstance<ISKWebMigrator>())
                        {
                            await webMigrator.StartWebMigration(selectedItems);
                        }
                        break;
                    // The site copy screen saves its jobs as Site (MigrateViewModel.Scheduling.cs).
                    case SharePointSiteObject.Site:
                    case SharePointSiteObject.SiteCollection:
                        using (var siteCollectionMigrator = MigrationBaseFactory.GetInstance<ISKSiteCollectionMigrator>())
                        {
                            // AditionalInfo is a JSON list read by position. Entry 0 is the URL
                            // matched against the destination web applications, and for OneDrive
                            // as subsites also the destination site collection. Entry 1 is the
                            // source web application used by GetSelectedSitecollectionResources.
                            // Entry 2, when present, is the OneDrive flag.
                            List<string> additionalInfo = null;
                            bool isOneDrive = false;
                            if (ScheduledItem.AditionalInfo != null)
                                additionalInfo = JsonConvert.DeserializeObject<List<string>>(ScheduledItem.AditionalInfo.ToString());
                            // Entry 2 is parsed only when the list has at least three entries;
                            // text that is not a boolean leaves isOneDrive false.
                            if (ScheduledItem.AditionalInfo != null && additionalInfo?.Count > 2)
                                bool.TryParse(additionalInfo[2], out isOneDrive);

                            // From central administration the selected URLs are resolved to site
                            // collection resources; otherwise the first selected URL is opened as
                            // a web.
                            if (MigrationConfig.SourceConnection.IsCentralAdmin)
                            {
                                if (isOneDrive)
                                {
                                    // Depending on the template option, OneDrive sites either
                                    // become subsites of the destination site collection at entry
                                    // 0 or are copied as personal site collections into the web
                                    // application at entry 0.
                                    if (MigrationConfig.Template.ListCopyOption.CanMigrateODBAsSubsite)
                                    {
                                        var webApplication = await GetWebApplicationByUrl(additionalInfo[0], MigrationConfig.DestinationConnection);
                                        await siteCollectionMigrator.MigrateOneDriveSitesAsSubSites(await GetSelectedSitecollectionResources(selectedItems, additionalInfo),
                                            await GetSiteCollectionResourceByUrl(additionalInfo[0], webApplication, MigrationConfig.DestinationConnection));
                                    }
                                    else
                                    {
                                        await siteCollectionMigrator.MigratePersonalSiteCollections(await GetSelectedSitecollectionResources(selectedItems, additionalInfo),
                                            await GetWebApplicationByUrl(additionalInfo[0], MigrationConfig.DestinationConnection));
                                    }
                                }
                                else
                                {
                                    var siteCollectionResources = await GetSelectedSitecollectionResources(selectedItems, additionalInfo);
                                    // Only the first resolved site collection is migrated. With no
                                    // match the list is empty and indexing throws, so the run ends
                                    // as Failed through the general catch.
                                    await siteCollectionMigrator.StartSiteCollectionMigration(siteCollectionResources[0],
                                        await GetWebApplicationByUrl(additionalInfo[0], MigrationConfig.DestinationConnection));
                                }
                            }
                            else
                            {
                                using (var webHelper = MigrationBaseFactory.GetInstance<ISKWebHelper>())
                                {
                                    // When the web is not found, the resource's name and URLs fall
                                    // back to the source connection's own site name and URL.
                                    SKWeb sourceWeb = await webHelper.GetWebByUrl(SourceConnection, selectedItems[0]);
                                    var sourceResource = new Resource(SharePointSiteObject.Site);
                                    if (sourceWeb != null)
                                    {
                                        sourceResource.Name = sourceWeb.Title;
                                        sourceResource.SiteUrl = sourceWeb.Url;
                                        sourceResource.Url = sourceWeb.Url;
                                    }
                                    else
                                    {
                                        sourceResource.Name = MigrationConfig.SourceConnection.SiteName;
                                        sourceResource.SiteUrl = MigrationConfig.SourceConnection.SiteUrl;
                                        sourceResource.Url = MigrationConfig.SourceConnection.SiteUrl;
                                    }

                                    await siteCollectionMigrator.StartSiteCollectionMigration(sourceResource,
                                        await GetWebApplicationByUrl(additionalInfo[0], MigrationConfig.DestinationConnection));
                                }
                            }
                        }
                        break;
                }

                // GetConsumingEnumerable in the listener blocks until the queue is complete, so
                // FinishAddItems must come before the listener is awaited. The counters are final
                // only after that wait.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                // A cancellation is recorded as UserCancelled whether it came from the user or
                // from CancelIfRequested; only the behaviour case rewrites the Started rows.
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;

                //Add Cancel status
                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                // The error row is queued before FinishAddItems, so the listener, still running,
                // saves it and counts it under Error.
                LogError(ex.Message, MigrateAction.Migrate, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                IsBusy = false;
                // A one-off job is finished; a repeating job goes back to InQueue for its next
                // run.
                ScheduledItem.MigrationStatus =
                 ScheduledItem.ScheduleInterval == ScheduleInterval.Once
                 ? ScheduledMigrationStatus.Completed
                 : ScheduledMigrationStatus.InQueue;
                ScheduledItem.CompletedOn = DateTime.Now;
                if (ScheduledHistory != null)
                {
                    ScheduledHistory.ScheduledMigrationStatus = ScheduledMigrationStatus.Completed;
                    ScheduledHistory.CompletedOn = DateTime.Now;
                    await MigrationHistoryManager.UpdateScheduledHistoryAsync(ScheduledHistory);
                }
                await MigrationHistoryManager.UpdateScheduledItemAsync(ScheduledItem);

                // This is not CreateOnly, so GenerateReport stamps the end time and stores the
                // report with its final counters.
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.IncrementalUpdate
                });

                PublishMessages();
                NotifyMigrationCompleted();
                ShowMigrationCompleteDialog();
            }
        }
        /// <summary>
        /// Finds a site collection under the given web application using the data provider's
        /// lookup. Any failure returns an empty Resource, not null.
        /// </summary>
        public async Task<Resource> GetSiteCollectionResourceByUrl(string url, Resource webApp, Connection connection)
        {
            try
            {
                using (var client = new SPDataProvider(connection, connection.SiteUrl, MigrationBaseFactory))
                {
                    var site = await client.GetSiteCollectionByUrl(connection, url, webApp);

                    return ModelConverter.ToResource(site.Item2);
                }
            }
            catch (Exception )
            {
                return new Resource();
            }
        }
        /// <summary>
        /// Returns the first web application whose URL matches by IsSameUrl. Returns null when none
        /// matches or when listing the web applications throws.
        /// </summary>
        public async Task<Resource> GetWebApplicationByUrl(string url, Connection connection)
        {
            try
            {
                using (var client = new SPDataProvider(connection, connection.SiteUrl, MigrationBaseFactory))
                {
                    var webApps = client.GetWebAppList().Select(r => ModelConverter.ToResource(r));

                    return webApps.FirstOrDefault(app => SKHelper.IsSameUrl(url, app.Url));
                }
            }
            catch (Exception)
            {
                return null;

            }
        }
        /// <summary>
        /// Resolves URLs to site collection resources, with the data provider opened on entry 1 of
        /// AditionalInfo. Any exception, or a web application that cannot be found, yields an empty
        /// list.
        /// </summary>
        public async Task<List<Resource>> GetSelectedSitecollectionResources(List<string> resourceUrls, List<string> additionalInfo)
        {
            try
            {
                using (var client = new SPDataProvider(MigrationConfig.SourceConnection, additionalInfo[1], MigrationBaseFactory))
                {
                    // Online, all site collections plus the OneDrive sites are listed and matched
                    // on SiteUrl. Site collections with template GROUP#0, compared ignoring case,
                    // are retagged as MicrosoftGroup before matching.
                    if (MigrationConfig.SourceConnection.SPVersion == SharePointVersion.MicrosoftAzure)
                    {
                        var siteCollectionResources = await Task.Run(() => client.GetOnlineSiteCollection());

                        foreach (var item in siteCollectionResources.Where(r => !string.IsNullOrEmpty(r.webTemplateId) && r.webTemplateId.Equals("GROUP#0", StringComparison.InvariantCultureIgnoreCase)).ToList())
                        {
                            item.NodeType = SharePointSiteObject.MicrosoftGroup;
                        }
                        var onedriveResources = new List<Resource>();
                        onedriveResources = await client.GetOneDriveResources(MigrationConfig.SourceConnection);

                        return siteCollectionResources.Concat(onedriveResources).Where(s => resourceUrls.Any(url => SKHelper.IsSameUrl(url, s.SiteUrl))).ToList();
                    }
                    else
                    {
                        // On premises, each site collection of the web application is fetched one
                        // at a time. Those without a URL are skipped, and the rest are matched on
                        // Url.
                        var webAppResource = await GetWebApplicationByUrl(additionalInfo[1], MigrationConfig.SourceConnection);

                        if (webAppResource != null)
                        {
                            var siteCollections = await Task.Run(() => client.GetSiteCollectionList(webAppResource));

                            var siteCollectionResources = new List<Resource>();

                            foreach (var siteCollection in siteCollections)
                            {
                                var site = await Task.Run(() => client.GetSiteCollection(webAppResource.ID, siteCollection));

                                if (!string.IsNullOrEmpty(site?.Url))
                                {
                                    siteCollectionResources.Add(ModelConverter.ToResource(site));
                                }
                            }

                            return siteCollectionResources.Where(s => resourceUrls.Any(url => SKHelper.IsSameUrl(url, s.Url))).ToList();
                        }
                    }
                    return new List<Resource>();
                }
            }
            catch (Exception)
            {
                return new List<Resource>();

            }
        }

        /// <summary>
        /// Runs a scheduled Teams to Teams job of the content migration module. It copies whole
        /// channels, or the single items of one list when IsItemsMigration is set. The tenant name
        /// of the first Microsoft connection on each side stands for both the name and the URL in
        /// the report. Closing goes through SetMigrationCompleted before IsBusy is cleared.
        /// </summary>
        public async Task StartTeamsToTeamsContentMigrationAsync()
        {
            try
            {
                NotifyMigrationStarted();
                PrepareMigrationConfig();
                MigrationConfig.Logger.LogInfoMessage("Started: StartTeamsToTeamsContentMigrationAsync");
                MigrationConfig.Report.SourceUrl = MigrationConfig.SourceConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                MigrationConfig.Report.DestinationUrl = MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                MigrationConfig.Report.SourceName = MigrationConfig.SourceConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                MigrationConfig.Report.DestinationName = MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                BlockingCollectionHandle = Task.Run(StartListening);

                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });
                MigrationConfig.Report.Module = MigrationModule.MigrateToTeams_ContentMigration;
                await UpdateScheduledItem();
                MigrationConfig.Logger.LogInfoMessage("Started: Deserializing Items");
                var teamsToTeamsAdditionalInfo = JsonConvert.DeserializeObject<TeamsToTeamsAdditionalInfo>(ScheduledItem.AditionalInfo);
                MigrationConfig.Logger.LogInfoMessage("Deserializing ContentMigrationTemplateMessage");
                // These copy options are passed only to the item migrator; this method never sets
                // CMTemplateMessage.
                var contentMigrationTemplateMessage = ScheduledItem.CopyOptions.DeserializeTo<MessageType.ContentMigrationTemplateMessage>();
                MigrationConfig.Logger.LogInfoMessage("Completed: Deserializing Items");

                List<ChannelConfiguredResource> channels = null;
                // Channel mode sends only the channels marked CanMigrate, together with the source
                // and destination team ids and site URLs from AditionalInfo.
                if (!teamsToTeamsAdditionalInfo.IsItemsMigration)
                {
                    channels = JsonConvert.DeserializeObject<List<ChannelConfiguredResource>>(ScheduledItem.SelectedSourceItems);

                    using (var teamsImporter = MigrationBaseFactory.GetInstance<ITeamsToTeamsImporter>())
                    {
                        await teamsImporter.StartChannelsMigration(channels.Where(s => s.CanMigrate).ToList(),
                            teamsToTeamsAdditionalInfo.SourceTeamId, teamsToTeamsAdditionalInfo.SourceSiteUrl,
                            teamsToTeamsAdditionalInfo.DestTeamId, teamsToTeamsAdditionalInfo.DestSiteUrl);
                    }
                }
                else
                {
                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKContentMigrator>())
                    {
                        // Item mode runs one list-type content migration from the selected item
                        // strings, the copy options, both lists converted to resources, their
                        // relative URLs and the source view id.
                        await skMigrator.StartContentMigration(JsonConvert.DeserializeObject<List<string>>(ScheduledItem.SelectedSourceItems), contentMigrationTemplateMessage,
                            AutoMapperBootstrapper.ConvertListAdditionalInfoToReource(teamsToTeamsAdditionalInfo.SourceList),
                            AutoMapperBootstrapper.ConvertListAdditionalInfoToReource(teamsToTeamsAdditionalInfo.DestList),
                            teamsToTeamsAdditionalInfo.SourceRelativeUrl, teamsToTeamsAdditionalInfo.DestRelativeUrl
                            , SharePointSiteObject.List,
                            teamsToTeamsAdditionalInfo.SrourceViewId);
                    }
                }
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
                MigrationConfig.Logger.LogInfoMessage("Completed: StartTeamsToTeamsContentMigrationAsync");
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;

                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.Migrate, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await SetMigrationCompleted();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Copies one whole team. SelectedSourceItems holds a single TeamConfiguredResource, and
        /// the first Microsoft connection on each side is the account used.
        /// </summary>
        public async Task StartTeamsToTeamsMigrationAsync()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Started: StartTeamsToTeamsMigrationAsync");
                NotifyMigrationStarted();
                PrepareMigrationConfig();
                MigrationConfig.Report.SourceUrl = MigrationConfig.SourceConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                MigrationConfig.Report.DestinationUrl = MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                MigrationConfig.Report.SourceType = EnvironmentType.Teams;
                MigrationConfig.Report.DestinationType = EnvironmentType.Teams;
                MigrationConfig.Report.SourceName = MigrationConfig.SourceConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                MigrationConfig.Report.DestinationName = MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                BlockingCollectionHandle = Task.Run(StartListening);
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });
                MigrationConfig.Report.Module = MigrationModule.MigrateToTeams_TeamsToTeams;
                await UpdateScheduledItem();
                MigrationConfig.Logger.LogInfoMessage("Started: Deserializing Items");
                var teamsConfiguredItems = JsonConvert.DeserializeObject<TeamConfiguredResource>(ScheduledItem.SelectedSourceItems);
                MigrationConfig.Logger.LogInfoMessage("Completed: Deserializing Items");
                List<TeamConfiguredResource> teamconfigresources = new List<TeamConfiguredResource>() { teamsConfiguredItems };

                // A team with an empty description gets its name instead. The list holds the same
                // object that is passed to the importer, so the change reaches it.
                foreach (TeamConfiguredResource team in teamconfigresources.Where(s => string.IsNullOrEmpty(s.Description)))
                {
                    team.Description = team.TeamName;
                }

                using (var teamsImporter = MigrationBaseFactory.GetInstance<ITeamsToTeamsImporter>())
                {
                    await teamsImporter.StartTeamsToTeamsMigration(new List<TeamConfiguredResource>() { teamsConfiguredItems },
                    MigrationConfig.SourceConnection.MicrosoftConnections.FirstOrDefault(), MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault());
                }

                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
                MigrationConfig.Logger.LogInfoMessage("Completed: StartTeamsToTeamsMigrationAsync");
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;
                //Add Cancel status
                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.Migrate, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await SetMigrationCompleted();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Migrates one Slack selection into one configured team. AditionalInfo holds the Slack
        /// migration info; its connection becomes SourceSlackConnection, and its workspace id and
        /// name describe the report's source.
        /// </summary>
        public async Task StartSlackToTeamsMigrationAsync()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Started: StartSlackToTeamsMigrationAsync");
                NotifyMigrationStarted();
                PrepareMigrationConfig();
                SlackMigrationInfo aditionalInfo = JsonConvert.DeserializeObject<SlackMigrationInfo>(ScheduledItem.AditionalInfo);
                SourceSlackConnection = aditionalInfo.SlackConnection;
                MigrationConfig.Report.SourceUrl = "https://app.slack.com/client/" + aditionalInfo.SlackConnection.WorkSpace.Id;
                MigrationConfig.Report.SourceName = aditionalInfo.SlackConnection.WorkSpace.Name;
                MigrationConfig.Report.SourceType = EnvironmentType.SlackClassic;
                MigrationConfig.Report.DestinationUrl = MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                MigrationConfig.Report.DestinationName = MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                MigrationConfig.Report.DestinationType = EnvironmentType.Teams;
                BlockingCollectionHandle = Task.Run(StartListening);

                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });
                MigrationConfig.Report.Module = MigrationModule.MigrateToTeams_SlackToTeams;
                await UpdateScheduledItem();
                MigrationConfig.Logger.LogInfoMessage("Started: Deserializing Items");
                CMTemplateMessage = ScheduledItem.CopyOptions.DeserializeTo<MessageType.ContentMigrationTemplateMessage>();

                MigrationConfig.Logger.LogInfoMessage("Deserializing TeamConfiguredResource");
                TeamConfiguredResource teamsConfiguredItems = JsonConvert.DeserializeObject<TeamConfiguredResource>(ScheduledItem.SelectedSourceItems);
                MigrationConfig.Logger.LogInfoMessage("Completed: Deserializing Items");
                // CMTemplateMessage was first read from CopyOptions and is now replaced by the
                // template in the migration info, so this template is the one CancelIfRequested
                // sees.
                CMTemplateMessage = aditionalInfo.MigrationTemplate;
                using (var teamsImporter = MigrationBaseFactory.GetInstance<ITeamsToTeamsImporter>())
                {
                    using (var migrator = MigrationBaseFactory.GetInstance<ISlackToTeamsImporter>())
                    {
                        // The importer receives the single team wrapped in a list, together with
                        // the whole migration info.
                        await migrator.StartSlackToTeamsMigration(new List<TeamConfiguredResource>() { teamsConfiguredItems }, aditionalInfo);
                    }
                }
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
                MigrationConfig.Logger.LogInfoMessage("Completed: StartSlackToTeamsMigrationAsync");
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;
                //cancel status
                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.Migrate, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await SetMigrationCompleted();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs either a Slack file copy into a channel's library (when IsContentMigration is set)
        /// or a channel migration. Both are driven by the SlackToTeamsAdditionalInfo stored in
        /// AditionalInfo.
        /// </summary>
        public async Task StartSlackContentToTeamsAsync()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Started: StartSlackContentToTeamsAsync");
                NotifyMigrationStarted();
                PrepareMigrationConfig();

                MigrationConfig.Logger.LogInfoMessage("Started: Deserializing SlackToTeamsAdditionalInfo");
                SlackToTeamsAdditionalInfo slacktoTeamsAdditionalInfo = JsonConvert.DeserializeObject<SlackToTeamsAdditionalInfo>(ScheduledItem.AditionalInfo);
                MigrationConfig.Logger.LogInfoMessage("Completed: Deserializing SlackToTeamsAdditionalInfo");
                SourceSlackConnection = slacktoTeamsAdditionalInfo.SlackMigrationInfo.SlackConnection;
                MigrationConfig.Report.SourceUrl = "https://app.slack.com/client/" + slacktoTeamsAdditionalInfo.SlackMigrationInfo.SlackConnection.WorkSpace.Id;
                MigrationConfig.Report.SourceName = slacktoTeamsAdditionalInfo.SlackMigrationInfo.SlackConnection.WorkSpace.Name;
                MigrationConfig.Report.SourceType = EnvironmentType.SlackClassic;
                MigrationConfig.Report.DestinationUrl = MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                MigrationConfig.Report.DestinationType = EnvironmentType.Teams;
                MigrationConfig.Report.DestinationName = MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                // GenerateReport in CreateOnly mode below resets Module to SharePointMigration,
                // so it is set again after that call.
                MigrationConfig.Report.Module = MigrationModule.MigrateToTeams_SlackContentToTeams;
                BlockingCollectionHandle = Task.Run(StartListening);
                //Generate the report at first time because when user can't finish the migration, the jobs should be available in migration reports
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });

                MigrationConfig.Report.Module = MigrationModule.MigrateToTeams_SlackContentToTeams;
                await UpdateScheduledItem();
                // The Slack template becomes CMTemplateMessage, which CancelIfRequested reads for
                // modules outside the SharePoint and Excel ones.
                CMTemplateMessage = slacktoTeamsAdditionalInfo.SlackMigrationInfo.MigrationTemplate;

                if (slacktoTeamsAdditionalInfo.IsContentMigration)
                {
                    MigrationConfig.Logger.LogInfoMessage("Started: Deserializing SlackFileInfo");
                    List<SlackFileInfo> slackFiles = JsonConvert.DeserializeObject<List<SlackFileInfo>>(ScheduledItem.SelectedSourceItems);
                    MigrationConfig.Logger.LogInfoMessage("Completed: Deserializing SlackFileInfo");
                    using (var slackMigrator = MigrationBaseFactory.GetInstance<ISKSlackFileMigrator>())
                    {
                        // The library comes from the selected channel's URL. With no channel the
                        // URL is null, and GetSharedDocumentLibraryAsync falls back to the site's
                        // Shared Documents library.
                        await slackMigrator.MigrateContent(slackFiles, slacktoTeamsAdditionalInfo.SlackMigrationInfo, await GetSharedDocumentLibraryAsync(((TeamsResource)slacktoTeamsAdditionalInfo.SelectedChannel)?.Url), slacktoTeamsAdditionalInfo.FolderUrl, slacktoTeamsAdditionalInfo.SelectedChannel);
                    }
                }
                else
                {
                    MigrationConfig.Logger.LogInfoMessage("Started: Deserializing ChannelConfiguredResource");
                    List<ChannelConfiguredResource> channelConfiguredResources = JsonConvert.DeserializeObject<List<ChannelConfiguredResource>>(ScheduledItem.SelectedSourceItems);
                    MigrationConfig.Logger.LogInfoMessage("Completed: Deserializing ChannelConfiguredResource");
                    using (var migrator = MigrationBaseFactory.GetInstance<ISlackToTeamsImporter>())
                    {
                        await migrator.MigrateChannels(channelConfiguredResources, slacktoTeamsAdditionalInfo.SlackMigrationInfo);
                    }
                }
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;

                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
                MigrationConfig.Logger.LogInfoMessage("Completed: StartSlackContentToTeamsAsync");
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;
                //Add Cancel status
                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.Migrate, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await SetMigrationCompleted();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Migrates Slack direct chats. SelectedSourceItems lists the chats, and only those marked
        /// CanMigrate are passed on. Module is set both before and after GenerateReport, and the
        /// later assignment is the one that is stored.
        /// </summary>
        public async Task StartSlackToTeamsChatsMigrationAsync()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Started: StartSlackContentToTeamsAsync");
                NotifyMigrationStarted();
                PrepareMigrationConfig();
                MigrationConfig.Logger.LogInfoMessage("Started: Deserializing SlackToTeamsAdditionalInfo");
                SlackToTeamsAdditionalInfo slacktoTeamsAdditionalInfo = JsonConvert.DeserializeObject<SlackToTeamsAdditionalInfo>(ScheduledItem.AditionalInfo);
                MigrationConfig.Logger.LogInfoMessage("Completed: Deserializing SlackToTeamsAdditionalInfo");
                SourceSlackConnection = slacktoTeamsAdditionalInfo.SlackMigrationInfo.SlackConnection;
                MigrationConfig.Report.SourceUrl = "https://app.slack.com/client/" + slacktoTeamsAdditionalInfo.SlackMigrationInfo.SlackConnection.WorkSpace.Id;
                MigrationConfig.Report.SourceName = slacktoTeamsAdditionalInfo.SlackMigrationInfo.SlackConnection.WorkSpace.Name;
                MigrationConfig.Report.SourceType = EnvironmentType.SlackClassic;
                MigrationConfig.Report.DestinationUrl = MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                MigrationConfig.Report.DestinationType = EnvironmentType.Teams;
                MigrationConfig.Report.DestinationName = MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                MigrationConfig.Report.Module = MigrationModule.MigrateToTeams_SlackChatsToTeams;
                BlockingCollectionHandle = Task.Run(StartListening);
                //Generate the report at first time because when user can't finish the migration, the jobs should be available in migration reports
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });

                MigrationConfig.Report.Module = MigrationModule.MigrateToTeams_SlackChatsToTeams;
                await UpdateScheduledItem();
                CMTemplateMessage = slacktoTeamsAdditionalInfo.SlackMigrationInfo.MigrationTemplate;
                List<SKChatMigrationInfo> selectedItems = JsonConvert.DeserializeObject<List<SKChatMigrationInfo>>(ScheduledItem.SelectedSourceItems);
                using (var slackMigrator = MigrationBaseFactory.GetInstance<ISKSlackDMMigrator>())
                {
                    await slackMigrator.StartChatsMigrations(slacktoTeamsAdditionalInfo.SlackMigrationInfo, selectedItems.Where(c => c.CanMigrate).ToList());
                }
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
                MigrationConfig.Logger.LogInfoMessage("Completed: StartSlackContentToTeamsAsync");
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;
                //Add Cancel status
                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.Migrate, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await SetMigrationCompleted();
                IsBusy = false;
            }
        }


        /// <summary>
        /// Scheduled file-system-to-Teams job (saved by the file system to Teams wizard).
        /// SelectedSourceItems holds one TeamConfiguredResource: a local folder that becomes a team,
        /// its sub-folders channels; the destination account is the job's destination connection.
        /// </summary>
        public async Task StartFStoTeamsMigrationAsync()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Started: StartFStoTeamsMigrationAsync");
                NotifyMigrationStarted();
                PrepareMigrationConfig();
                // The first Microsoft connection of the destination names the report's destination
                // and is also the account the importer uses.
                var destination = MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault();
                // The source is the local machine, shown as Constant.MyComputer for both name and
                // URL.
                MigrationConfig.Report.SourceUrl = MigrationConfig.Report.SourceName = Constant.MyComputer;
                MigrationConfig.Report.DestinationUrl = MigrationConfig.Report.DestinationName = destination.TenantName;
                MigrationConfig.Report.SourceType = EnvironmentType.FileSystem;
                MigrationConfig.Report.DestinationType = EnvironmentType.Teams;
                BlockingCollectionHandle = Task.Run(StartListening);
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });
                MigrationConfig.Report.Module = MigrationModule.FileSystemToTeams;
                await UpdateScheduledItem();
                // Each job holds one team, which is wrapped in a list for the importer.
                var team = JsonConvert.DeserializeObject<TeamConfiguredResource>(ScheduledItem.SelectedSourceItems);
                using (var importer = MigrationBaseFactory.GetInstance<ISKFileSystemToTeamsImporter>())
                {
                    await importer.StartFileSystemToTeamsMigration(new List<TeamConfiguredResource> { team }, destination);
                }
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
                MigrationConfig.Logger.LogInfoMessage("Completed: StartFStoTeamsMigrationAsync");
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;
                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.Migrate, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await SetMigrationCompleted();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Scheduled file system content to Teams job (saved by the content wizard). SelectedSourceItems
        /// holds the picked files and folders (folders are walked now, as a scheduled import's are);
        /// AditionalInfo the channel folder of the team site and the copy options, and, when the
        /// wizard's configuration step made rows, the team's library, the team and each row's choice
        /// (source path, migrate as, flatten): a folder row to become a new channel gets it and goes
        /// into the channel's folder, one to merge into the library gives its content to the
        /// library's root, any other goes into the channel folder; a flattened row loses its sub-folders.
        /// </summary>
        public async Task StartFSContentToTeamsMigrataionAsync()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Started: StartFSContentToTeamsMigrataionAsync");
                NotifyMigrationStarted();
                PrepareMigrationConfig();
                // AditionalInfo is a five-part tuple: the channel folder resource, the import copy
                // options, the team's library, the team id and the configuration rows.
                var (destination, importOptions, library, teamId, rows) = JsonConvert.DeserializeObject<Tuple<Resource, MessageType.ImportCopyOptionsMessage, Resource, string, List<Tuple<string, SPObjectMigrateAs, bool>>>>(ScheduledItem.AditionalInfo);
                MigrationConfig.Report.SourceUrl = MigrationConfig.Report.SourceName = Constant.MyComputer;
                // The report's destination is the channel folder's site URL.
                MigrationConfig.Report.DestinationUrl = MigrationConfig.Report.DestinationName = destination.SiteUrl;
                MigrationConfig.Report.SourceType = EnvironmentType.FileSystem;
                MigrationConfig.Report.DestinationType = EnvironmentType.Teams;
                BlockingCollectionHandle = Task.Run(StartListening);
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });
                MigrationConfig.Report.Module = MigrationModule.FileSystemToTeamsContent;
                await UpdateScheduledItem();
                // Mappings for the destination root site are stored in MigrationConfig before any
                // import starts.
                MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                CMTemplateMessage = ScheduledItem.CopyOptions.DeserializeTo<MessageType.ContentMigrationTemplateMessage>();
                // With no rows, the whole selection is walked once into FileSystemTree and
                // imported into the channel folder in one call. With rows, each selected node is
                // imported on its own. Its row is the first one whose path equals the node's
                // FullUrl exactly, and a node without a row is imported plainly into the channel
                // folder.
                if (rows == null)
                {
                    await Task.Run(() => GetFileSystemTree(CMTemplateMessage, new ImportAdditionalOptions { ImportCopyOptions = importOptions }));
                    using (var importer = MigrationBaseFactory.GetInstance<ISKFileSystemToSPImporter>())
                    {
                        await importer.StartImportFromFsToSP(FileSystemTree, destination, destination.SiteUrl, importOptions, CMTemplateMessage);
                    }
                }
                else
                    foreach (var node in JsonConvert.DeserializeObject<List<SKFileSystemTree>>(ScheduledItem.SelectedSourceItems))
                        await ImportFSContentRowAsync(node, rows.FirstOrDefault(r => r.Item1 == node.FullUrl), destination, library, teamId, importOptions);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
                MigrationConfig.Logger.LogInfoMessage("Completed: StartFSContentToTeamsMigrataionAsync");
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;
                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.Migrate, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await SetMigrationCompleted();
                IsBusy = false;
            }
        }

        /// <summary>
        /// To update end date and next migration time when a job is completed.
        /// </summary>
        /// <returns></returns>
        private async Task SetMigrationCompleted()
        {
            // The closing steps are wrapped so that a failure while saving the job, the history
            // row or the report is logged instead of escaping the caller's finally block. Steps
            // after the failing one, such as the dialog, are then skipped.
            try
            {
                ScheduledItem.MigrationStatus =
                    ScheduledItem.ScheduleInterval == ScheduleInterval.Once
                    ? ScheduledMigrationStatus.Completed
                    : ScheduledMigrationStatus.InQueue;

                ScheduledItem.CompletedOn = DateTime.Now;

                if (ScheduledHistory != null)
                {
                    ScheduledHistory.ScheduledMigrationStatus = ScheduledMigrationStatus.Completed;
                    ScheduledHistory.CompletedOn = DateTime.Now;
                    NotifyOfPropertyChange(() => ScheduledHistory);
                    NotifyOfPropertyChange(() => ScheduledHistory.CompletedOn);
                    await MigrationHistoryManager.UpdateScheduledHistoryAsync(ScheduledHistory);
                }
                

                await MigrationHistoryManager.UpdateScheduledItemAsync(ScheduledItem);

                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.IncrementalUpdate
                });

                PublishMessages();
                NotifyMigrationCompleted();
                ShowMigrationCompleteDialog();
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Copies SharePoint lists or one library into Teams. List jobs hand their list ids to the
        /// scheduled list migrator. Library jobs either copy the library as a library, renamed and
        /// optionally flattened, or move its content into a channel folder, creating the channel
        /// first when the team is new.
        /// </summary>
        public async Task StartSharePointToTeamsMigration()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("Started: StartSharePointToTeamsMigration");
                NotifyMigrationStarted();
                PrepareMigrationConfig();
                BlockingCollectionHandle = Task.Run(StartListening);
                MigrationConfig.Report.DestinationName = MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().TenantName;
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });

                MigrationConfig.Report.Module = MigrationModule.MigrateToTeams_SPToTeams;
                await UpdateScheduledItem();
                MigrationConfig.SourceConnection = await CookieHelper.GetConnectionCookies(MigrationBaseFactory.MigrationConfig.SourceConnection);
                // A missing rename list defaults to an empty one; the library branch below may
                // replace it with a single entry.
                MigrationConfig.Template.ListCopyOption.AdditionalListInfos = MigrationConfig.Template.ListCopyOption.AdditionalListInfos ?? new List<AdditionalListInfo>();
                MigrationConfig.DestinationConnection = await CookieHelper.GetConnectionCookies(MigrationBaseFactory.MigrationConfig.DestinationConnection);
                
                if (ScheduledItem.SharePointObect == SharePointSiteObject.List)
                {
                    MigrationConfig.Logger.LogInfoMessage("Started: Deserializing ScheduledItem SelectedSourceItems");
                    var listIds = JsonConvert.DeserializeObject<List<string>>(ScheduledItem.SelectedSourceItems);
                    MigrationConfig.Logger.LogInfoMessage("Completed: Deserializing ScheduledItem SelectedSourceItems");
                    // An empty id list runs no migrator, and the run still ends as Completed.
                    if (listIds.Count > 0)
                    {
                        using (var listMigrator = MigrationBaseFactory.GetInstance<ISKListMigrator>())
                        {
                            await listMigrator.ScheduleListMigration(listIds);
                        }
                    }
                }
                else if (ScheduledItem.SharePointObect == SharePointSiteObject.Library)
                {
                    MigrationConfig.Logger.LogInfoMessage("Started: Deserializing SPToTeamAdditionalInfo");
                    var spToTeamAdditionalInfo = JsonConvert.DeserializeObject<SPToTeamAdditionalInfo>(ScheduledItem.AditionalInfo);
                    MigrationConfig.Logger.LogInfoMessage("Deserializing TeamLibraryItem");
                    TeamLibraryItem teamLibraryItem = JsonConvert.DeserializeObject<TeamLibraryItem>(ScheduledItem.SelectedSourceItems);
                    MigrationConfig.Logger.LogInfoMessage("Completed: Deserializing SPToTeamAdditionalInfo & TeamLibraryItem");
                    if (teamLibraryItem.SPObjectMigrateAs == SPObjectMigrateAs.Library)
                    {
                        // The single rename entry gives the copied library its chosen custom name,
                        // and IsMerge sets CanFlattenHierarchy.
                        MigrationConfig.Template.ListCopyOption.AdditionalListInfos = new List<AdditionalListInfo>()
                                                {
                                                     new AdditionalListInfo
                                                     {
                                                        RenameAs = teamLibraryItem.CustomName,
                                                        ListId = teamLibraryItem.SKListBase.Id
                                                     }
                                                };
                        MigrationConfig.Template.ListCopyOption.CanFlattenHierarchy = teamLibraryItem.IsMerge;
                        using (var listMigrator = MigrationBaseFactory.GetInstance<ISKListMigrator>())
                        {
                            await listMigrator.ScheduleListMigration(new List<string> { teamLibraryItem.SKListBase.Id.ToString() });

                        }
                    }
                    else
                    {
                        MessageType.SPToTeamsCopyOptionsMessage sptoTeamsCopyOptionsMessage = new MessageType.SPToTeamsCopyOptionsMessage
                        {
                            TeamMigrationItem = teamLibraryItem,
                            SilentModeActionBehaviour = MigrationConfig.Template.SilentModeActionBehaviour
                        };
                        // For accounts not using OAuth2, the password from the credentials is
                        // copied onto the first Microsoft connection as EncryptedPassword before
                        // the Teams calls.
                        if (MigrationConfig.DestinationConnection.AuthenticationType != AuthenticationType.OAuth2)
                            MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().EncryptedPassword = MigrationConfig.DestinationConnection.Credentials.Password;
                        SKChannelMigrationInfo channelMigrationInfo = new SKChannelMigrationInfo();
                        // For a new team migrated as a channel, the channel is created first and
                        // its URL becomes the destination.
                        if (spToTeamAdditionalInfo.IsNewTeam && sptoTeamsCopyOptionsMessage.TeamMigrationItem.SPObjectMigrateAs == SPObjectMigrateAs.Channel)
                        {
                            using (var spToTeamsImporter = MigrationBaseFactory.GetInstance<ISKSharepointToTeamsImporter>())
                            {
                                channelMigrationInfo = await spToTeamsImporter.StartChannelMigration(MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault(), spToTeamAdditionalInfo.TeamId, sptoTeamsCopyOptionsMessage);
                            }

                            if (channelMigrationInfo != null)
                            {
                                spToTeamAdditionalInfo.DestinationUrl = ((TeamsResource)channelMigrationInfo.Channel).Url;
                                sptoTeamsCopyOptionsMessage.TeamMigrationItem.SelectedChannel = channelMigrationInfo.Channel;
                            }
                            else
                            {
                                // If no channel came back, the queue is closed and the method
                                // returns early. The status is not set to Completed, but the
                                // finally block still records the run and its report.
                                MigrationConfig.FinishAddItems();
                                await BlockingCollectionHandle;
                                return;
                            }
                        }
                        
                        // If there is still no destination URL, the new channel's URL is used when
                        // known, and otherwise the channel selected in the job.
                        if (string.IsNullOrEmpty(spToTeamAdditionalInfo.DestinationUrl))
                            spToTeamAdditionalInfo.DestinationUrl = string.IsNullOrEmpty(channelMigrationInfo?.Channel?.Url) ? ((TeamsResource)teamLibraryItem.SelectedChannel).Url : ((TeamsResource)channelMigrationInfo.Channel).Url;
                        // No channel URL is passed, so this is always the site's Shared Documents
                        // library.
                        SKListOrLibrary library = await GetSharedDocumentLibraryAsync();
                        MigrationConfig.CurrentDestinationWeb = new SKWebInfo(MigrationConfig.DestinationConnection.SiteUrl, MigrationConfig.DestinationConnection.SiteName,"");
                        using (var contentMigrator = MigrationBaseFactory.GetInstance<ISKSharepointToTeamsImporter>())
                        {
                            // Custom permissions are switched off for channel content.
                            MigrationConfig.Template.ListCopyOption.IsCustomPermissions = false;
                            await contentMigrator.MigrateChannelContent(sptoTeamsCopyOptionsMessage, library, spToTeamAdditionalInfo.DestinationUrl);
                        }
                    }
                }

                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
                MigrationConfig.Logger.LogInfoMessage("Completed: StartSharePointToTeamsMigration");
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;
                //Add cancel status
                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.Migrate, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await SetMigrationCompleted();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the list at the given URL, or the destination site's Shared Documents library when
        /// none is given. Only null falls back; an empty string is still used as a URL.
        /// </summary>
        private async Task<SKListOrLibrary> GetSharedDocumentLibraryAsync(string channelUrl = null)
        {
            using (var spDataProvider = new SPDataProvider(MigrationConfig.DestinationConnection, MigrationConfig.DestinationConnection.SiteUrl, MigrationBaseFactory))
            {
                return await spDataProvider.GetListByUrl(channelUrl ?? SKHelper.UrlCombine(MigrationConfig.DestinationConnection.SiteUrl, "/Shared Documents"));
            }
        }

        /// <summary>
        /// Turns a run-level failure into an Error row for the report, carrying the current source
        /// and destination web when they are known. It is queued as CreateAndIncrement, so the
        /// listener saves and counts it. A failure while building or queueing the row is only
        /// logged.
        /// </summary>
        private void LogError(string errrorMsg, MigrateAction action,
            SharePointSiteObject spObject)
        {
            try
            {
                var errorItem = new TransferredItem
                {
                    Date = DateTime.Now,
                    Action = action,
                    Details = errrorMsg,
                    Status = ItemMigrationStatus.Error,
                    SPObject = spObject,

                    //Source Site Details
                    SourceSiteName = MigrationConfig.CurrentSourceWeb?.SiteName,
                    SourceSiteUrl = MigrationConfig.CurrentSourceWeb?.SiteUrl,

                    //Destination Site Details
                    DestinationSiteName = MigrationConfig.CurrentDestinationWeb?.SiteName,
                    DestinationSiteUrl = MigrationConfig.CurrentDestinationWeb?.SiteUrl,

                    Type = SKModelConstant.SiteObjectTypes[spObject]
                };
                MigrationConfig.NotifyItemTransferred(
                    new TransferredItemSaveEventArgs
                    {
                        Item = errorItem,
                        ReportId = MigrationConfig.Report.Id,
                        SaveMode = SaveMode.CreateAndIncrement
                    });
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Fills MigrationConfig.FSUserOrGroups from four calls to the principal manager: users,
        /// then groups, each with false and then true. A list that already has entries is kept as
        /// it is.
        /// </summary>
        private void FetchFSUserMappings()
        {
            if (MigrationConfig.FSUserOrGroups == null || MigrationConfig.FSUserOrGroups.Count == 0)
            {
                using (var principalManager = MigrationBaseFactory.GetInstance<IFSPrincipalManager>())
                {
                    MigrationConfig.FSUserOrGroups = new List<FSUserOrGroupInfo>();
                    MigrationConfig.FSUserOrGroups.AddRange(principalManager.GetUsersInFSUserOrGroupInfo(false));
                    MigrationConfig.FSUserOrGroups.AddRange(principalManager.GetUsersInFSUserOrGroupInfo(true));
                    MigrationConfig.FSUserOrGroups.AddRange(principalManager.GetGroupsInFSUserOrGroupInfo(false));
                    MigrationConfig.FSUserOrGroups.AddRange(principalManager.GetGroupsInFSUserOrGroupInfo(true));
                }
            }
        }

        /// <summary>
        /// Imports local files and folders into one SharePoint library. File system principals are
        /// gathered before the report is created, and only the destination connection gets fresh
        /// cookies. The selection is walked on the thread pool into FileSystemTree and then
        /// imported into the library, identified by id, under the configured folder URL.
        /// </summary>
        public async Task StartImport()
        {
            try
            {
                NotifyMigrationStarted();
                PrepareMigrationConfig();
                BlockingCollectionHandle = Task.Run(StartListening);
                FetchFSUserMappings();
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });

                await UpdateScheduledItem();
                MigrationConfig.DestinationConnection = await CookieHelper.GetConnectionCookies(MigrationConfig.DestinationConnection);
                MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                CMTemplateMessage = ScheduledItem.CopyOptions.DeserializeTo<MessageType.ContentMigrationTemplateMessage>();
                ImportAdditionalOptions additionalInfo = ScheduledItem.AditionalInfo.DeserializeTo<ImportAdditionalOptions>();
                await Task.Run(() => GetFileSystemTree(CMTemplateMessage, additionalInfo));
                using (var skMigrator = MigrationBaseFactory.GetInstance<ISKFileSystemToSPImporter>())
                {
                    await skMigrator.StartImportFromFsToSP(FileSystemTree, new Resource { ID = additionalInfo.LibraryId }, additionalInfo.FolderUrl, additionalInfo.ImportCopyOptions,
                    CMTemplateMessage);
                }
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;
                //Add cancel status
                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.Filter, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;                
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                IsBusy = false;
                ScheduledItem.MigrationStatus =
                 ScheduledItem.ScheduleInterval == ScheduleInterval.Once
                 ? ScheduledMigrationStatus.Completed
                 : ScheduledMigrationStatus.InQueue;
                ScheduledItem.CompletedOn = DateTime.Now;
                if (ScheduledHistory != null)
                {
                    ScheduledHistory.ScheduledMigrationStatus = ScheduledMigrationStatus.Completed;
                    ScheduledHistory.CompletedOn = DateTime.Now;
                    await MigrationHistoryManager.UpdateScheduledHistoryAsync(ScheduledHistory);
                }
                await MigrationHistoryManager.UpdateScheduledItemAsync(ScheduledItem);

                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.IncrementalUpdate
                });

                PublishMessages();
                NotifyMigrationCompleted();
                ShowMigrationCompleteDialog();
            }
        }
        /// <summary>
        /// One configuration row of a scheduled file system content job, as the wizard's run does it:
        /// the folder walked (filtered by the template's dates), then imported into its destination.
        /// </summary>
        private async Task ImportFSContentRowAsync(SKFileSystemTree node, Tuple<string, SPObjectMigrateAs, bool> row, Resource folder, Resource library, string teamId,
            MessageType.ImportCopyOptionsMessage importOptions)
        {
            // A node is a folder when its Type, read as text, parses to Folder or
            // FileSystemFolder. Only folders can become a channel or merge into the library, so
            // the row's choice for a file is ignored.
            bool isFolder = Enum.TryParse(Convert.ToString(node.Type), out SharePointSiteObject kind) && (kind == SharePointSiteObject.Folder || kind == SharePointSiteObject.FileSystemFolder);
            bool toChannel = isFolder && row?.Item2 == SPObjectMigrateAs.CreateNewChannel;
            bool toLibrary = isFolder && row?.Item2 == SPObjectMigrateAs.MergeToLibrary;
            // The node is renamed to the display name the new channel actually received, so its
            // folder matches that name even if it differs from the local one.
            if (toChannel)
            {
                // The channel's folder is the folder of its name at the library's root.
                using (var teamsImporter = MigrationBaseFactory.GetInstance<ISKSharepointToTeamsImporter>())
                    node.Name = (await teamsImporter.CreateChannel(MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault(), node.Name, node.Name, teamId)).DisplayName;
                node.Url = "/" + node.Name;
            }
            // Each row starts from an empty tree. A merged folder is left out, so only its content
            // is imported, at the library root because its parent path is empty.
            FileSystemTree = new List<SKFileSystemTree>();
            if (!toLibrary)
                FileSystemTree.Add(node);
            if (isFolder)
                await Task.Run(() => IterateFileSystemFolders(node.FullUrl, toLibrary ? string.Empty : node.Name, node.ID, CMTemplateMessage,
                    new ImportAdditionalOptions { ImportCopyOptions = importOptions }, IoC.Get<IZetaFileSystemManager>()));
            // Flattening keeps only the node and the files, and points each file straight under
            // the node. For example, Docs/x/y/a.txt becomes Docs/a.txt, or /a.txt when merging
            // into the library.
            if (row?.Item3 == true)
                FileSystemTree = FileSystemTree.Where(n => n == node || Equals(n.Type, SharePointSiteObject.File)).Select(n =>
                {
                    if (n != node) n.Url = (toLibrary ? string.Empty : node.Name) + "/" + n.Name;
                    return n;
                }).ToList();
            // Channel and library rows import into the team's library, and any other row into the
            // channel folder; the target's SiteUrl is passed as the destination URL.
            var destination = toChannel || toLibrary ? library : folder;
            using (var importer = MigrationBaseFactory.GetInstance<ISKFileSystemToSPImporter>())
                await importer.StartImportFromFsToSP(FileSystemTree, destination, destination.SiteUrl, importOptions, CMTemplateMessage);
        }

        //Store file system tree
        private void GetFileSystemTree(MessageType.ContentMigrationTemplateMessage contentMigrationTemplateMessage, ImportAdditionalOptions importoptions)
        {
            // Adds every selected node to FileSystemTree and walks each folder below it, using the
            // folder's own name as the path prefix. It appends to the list as it stands, without
            // clearing it.
            IZetaFileSystemManager zetaFileSystemManager = IoC.Get<IZetaFileSystemManager>();
            List<SKFileSystemTree> fileSystemNodes = JsonConvert.DeserializeObject<List<SKFileSystemTree>>(ScheduledItem.SelectedSourceItems);
            foreach (SKFileSystemTree node in fileSystemNodes)
            {
                if (Enum.TryParse(Convert.ToString(node.Type), out SharePointSiteObject kind) && (kind == SharePointSiteObject.Folder || kind == SharePointSiteObject.FileSystemFolder))
                {
                    FileSystemTree.Add(node);
                    IterateFileSystemFolders(node.FullUrl, node.Name, node.ID, contentMigrationTemplateMessage, importoptions, zetaFileSystemManager);
                }
                else
                    FileSystemTree.Add(node);
            }
        }
        //iterate folder and subfolder to list down items based on migration copy options
        private void IterateFileSystemFolders(string folderPath, string parentFolderUrl, string parentId,
            MessageType.ContentMigrationTemplateMessage cMTemplateMessage, ImportAdditionalOptions importoptions, IZetaFileSystemManager zetaFileSystemManager)
        {
            // Walks one folder: first its files, then each subfolder, each followed by a recursive
            // walk of it. Added nodes take the folder's id as ParentId. Hidden and System entries
            // are skipped, and only files are date filtered. Missing entries and failures on
            // single entries become Error rows instead of stopping the walk.
            DateTime startDate = Convert.ToDateTime(cMTemplateMessage.FilterRangeStartDate);
            DateTime endDate = Convert.ToDateTime(cMTemplateMessage.FilterRangeEndDate);
            List<ZetaLongPaths.ZlpFileInfo> sourceFiles = new List<ZetaLongPaths.ZlpFileInfo>();

            //filtr based on time stamp
            if (cMTemplateMessage.IsFilterByRangeEnabled)
            {
                // The range includes both ends and uses LastWriteTime for Modified, CreationTime
                // otherwise. If the end date carries no time of day, a file written later on that
                // last day falls outside the range.
                sourceFiles = zetaFileSystemManager.GetFiles(folderPath).Where(s => (s.Attributes & FileAttributes.System) != FileAttributes.System && (s.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden).ToList()
                .Where(file => cMTemplateMessage.FilterByRangeType == TimeStamps.Modified ? ((file.LastWriteTime >= startDate) && (file.LastWriteTime <= endDate)) : ((file.CreationTime >= startDate) && (file.CreationTime <= endDate))).ToList();
            }
            else
                sourceFiles = zetaFileSystemManager.GetFiles(folderPath).Where(s => (s.Attributes & FileAttributes.System) != FileAttributes.System && (s.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden).ToList();

            // The parent path may have special characters replaced, and "vti_" in it is replaced
            // with ReplaceWith, or "_" when that is empty. Item names below use the same
            // replacement, so with no ReplaceWith, a folder "a_vti_b" appears in paths and is
            // named as "a__b".
            parentFolderUrl = (importoptions.ImportCopyOptions.CanAllowSpecialChars ? parentFolderUrl.ReplaceSpecialCharacters
            (importoptions.ImportCopyOptions.ReplaceWith, MigrationConfig.DestinationConnection.SPVersion)
            : parentFolderUrl).Replace("vti_", !string.IsNullOrEmpty(importoptions.ImportCopyOptions.ReplaceWith) ? importoptions.ImportCopyOptions.ReplaceWith : "_");

            foreach (var file in sourceFiles)
            {
                try
                {
                    // A file that was listed but no longer exists is recorded as an Error row and
                    // is not added to the tree.
                    if (!file.Exists)
                    {
                        var transferredItem = new TransferredItem
                        {
                            Date = DateTime.Now,
                            Action = MigrateAction.Filter,
                            SourceSiteName = file.Name,
                            SourcePath = file.FullName,
                            Details = "File does not exist file system",
                            Title = file.Name,
                            Status = ItemMigrationStatus.Error,
                            SPObject = SharePointSiteObject.File,
                            Type = SKModelConstant.SiteObjectTypes[SharePointSiteObject.File]
                        };

                        MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs
                        {
                            Item = transferredItem,
                            ReportId = MigrationConfig.Report.Id,
                            SaveMode = SaveMode.CreateAndIncrement
                        });
                    }
                    else
                    {
                        // Only the part of the name before the extension is cleaned; the extension
                        // is kept unchanged. File Urls are the parent path plus the name with no
                        // leading slash, for example Docs/report.txt, while folder Urls start with
                        // a slash.
                        var withoutExtFileName = importoptions.ImportCopyOptions.CanAllowSpecialChars ? file.NameWithoutExtension.ReplaceSpecialCharacters
                        (importoptions.ImportCopyOptions.ReplaceWith, MigrationConfig.DestinationConnection.SPVersion)
                        : file.NameWithoutExtension;
                        withoutExtFileName = withoutExtFileName.Replace("vti_", !string.IsNullOrEmpty(importoptions.ImportCopyOptions.ReplaceWith) ? importoptions.ImportCopyOptions.ReplaceWith : "_");
                        string modifiedfilename = withoutExtFileName + file.Extension;
                        // Each file gets a new GUID as its ID and the walked folder's id as
                        // ParentId; Size is the length in bytes.
                        FileSystemTree.Add(new SPMigrator.SKModels.SKFileSystemTree
                        {
                            FullUrl = file.FullName,
                            Name = modifiedfilename,
                            Url = parentFolderUrl + "/" + modifiedfilename,
                            Type = SharePointSiteObject.File,
                            ID = Convert.ToString(Guid.NewGuid()),
                            ParentId = parentId,
                            Size = Convert.ToDouble(file.Length),
                            Created = Convert.ToString(file.CreationTime),
                            Modified = Convert.ToString(file.LastWriteTime),
                            Author = file.GetOwner(),
                            Extension = file.Extension,
                            NameWithOutExtension = file.NameWithoutExtension,
                            SourceItemTitle = file.Name // from fillesystem
                        });
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one file is logged, and its Error row is added directly to the
                    // queue that the listener drains.
                    MigrationConfig.Logger.LogException(ex);
                    var errorItem = new TransferredItem
                    {
                        Date = DateTime.Now,
                        Action = MigrateAction.Filter,
                        Type = SKModelConstant.SiteObjectTypes[SharePointSiteObject.File],
                        SPObject = SharePointSiteObject.File,
                        Status = ItemMigrationStatus.Error,
                        Details = ex.Message,
                        Title= file.Name
                    };
                    MigrationConfig.TransferredItems.Add(new TransferredItemSaveEventArgs
                    {
                        Item = errorItem,
                        ReportId = MigrationConfig.Report.Id,
                        SaveMode = SaveMode.CreateAndIncrement
                    });
                }
            }

            // Subfolders get the same Hidden and System filter, but no date filter.
            var files = zetaFileSystemManager.GetSubdirectories(folderPath).Where(s => (s.Attributes & FileAttributes.System) != FileAttributes.System && (s.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden).ToList();
            foreach (var file in files)
            {
                try
                {
                    // The id is created before the existence check, so the folder row and the
                    // recursive walk below share it as the parent id.
                    string guid = Convert.ToString(Guid.NewGuid());

                    if (!file.Exists)
                    {
                        var transferredItem = new TransferredItem
                        {

                            Date = DateTime.Now,
                            Action = MigrateAction.Filter,
                            SourceSiteName = file.Name,
                            SourcePath = file.FullName,
                            Details = "Folder does not exist file system",
                            Title = file.Name,
                            Status = ItemMigrationStatus.Error,
                            SPObject = SharePointSiteObject.Folder,
                            Type = SKModelConstant.SiteObjectTypes[SharePointSiteObject.Folder]
                        };
                        MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs
                        {
                            Item = transferredItem,
                            ReportId = MigrationConfig.Report.Id,
                            SaveMode = SaveMode.CreateAndIncrement
                        });
                    }
                    else
                    {
                        var folderName = importoptions.ImportCopyOptions.CanAllowSpecialChars ? file.Name.ReplaceSpecialCharacters
                                                (importoptions.ImportCopyOptions.ReplaceWith, MigrationConfig.DestinationConnection.SPVersion) : file.Name;
                        folderName = folderName.Replace("vti_", !string.IsNullOrEmpty(importoptions.ImportCopyOptions.ReplaceWith) ? importoptions.ImportCopyOptions.ReplaceWith : "_");
                        
                        // Folder Urls start with a slash: a subfolder x under the parent path Docs
                        // gets /Docs/x.
                        FileSystemTree.Add(new SPMigrator.SKModels.SKFileSystemTree
                        {
                            FullUrl = file.FullName,
                            Url = "/" + parentFolderUrl + "/" + folderName,
                            Name = folderName,
                            Type = SharePointSiteObject.Folder,
                            ID = guid,
                            ParentId = parentId,
                            Created = Convert.ToString(file.CreationTime),
                            Modified = Convert.ToString(file.LastWriteTime),
                            NameWithOutExtension = file.Name,
                            SourceItemTitle = file.Name,
                        });
                    }
                    // The walk continues into the folder unless its entry reports IsError, even
                    // when it was recorded as missing above. The raw name is appended, and the
                    // callee cleans the whole parent path again.
                    if (!file.IsError)
                        this.IterateFileSystemFolders(file.FullName, parentFolderUrl + "/" + file.Name, guid, cMTemplateMessage, importoptions, zetaFileSystemManager);
                }
                catch (Exception ex)
                {
                    // A failure on a subfolder is logged and recorded as an Error row, and the
                    // walk moves on to the next subfolder.
                    MigrationConfig.Logger.LogException(ex);
                    var errorItem = new TransferredItem
                    {
                        Date = DateTime.Now,
                        Action = MigrateAction.Filter,
                        Details = ex.Message,
                        Title = file.Name,
                        Status = ItemMigrationStatus.Error,
                        SPObject = SharePointSiteObject.Folder,
                        Type = SKModelConstant.SiteObjectTypes[SharePointSiteObject.Folder]
                    };
                    MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs
                    {
                        Item = errorItem,
                        ReportId = MigrationConfig.Report.Id,
                        SaveMode = SaveMode.CreateAndIncrement
                    });
                }
            }
        }

        /// <summary>
        /// Imports files listed in a spreadsheet into SharePoint. SelectedSourceItems is passed to
        /// the importer as it stands. AditionalInfo supplies the sheet, the target resource and
        /// URL, the source and target columns, and the column that holds file names.
        /// </summary>
        public async Task StartMetadaExcelImport()
        {
            try
            {
                NotifyMigrationStarted();
                PrepareMigrationConfig();
                BlockingCollectionHandle = Task.Run(StartListening);
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });

                await UpdateScheduledItem();
                MigrationConfig.DestinationConnection = await CookieHelper.GetConnectionCookies(MigrationConfig.DestinationConnection);
                MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                CMTemplateMessage = ScheduledItem.CopyOptions.DeserializeTo<MessageType.ContentMigrationTemplateMessage>();

                var additionalOptions = JsonConvert.DeserializeObject<MetadataExcelImportOptions>(ScheduledItem.AditionalInfo);

                using (var skMigrator = MigrationBaseFactory.GetInstance<ISKImportFilesByPath>())
                {
                    await skMigrator.StartImportFsToSp(ScheduledItem.SelectedSourceItems, additionalOptions.SelectedSheetName,
                        additionalOptions.TargetResourceId, additionalOptions.TargetItemsUrl,
                        additionalOptions.SelectedSourceColumn, additionalOptions.SelectedTargetCoumn,
                        additionalOptions.SelectedColNameForFileNames, CMTemplateMessage,
                        additionalOptions.ImportCopyOptions,
                        IoC.Get<Cyrenex.SPMigrator.Helper.ExcelUtility.IExcelManager>());
                }
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;
                //Add cancel status
                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.Filter, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                IsBusy = false;
                ScheduledItem.MigrationStatus =
                 ScheduledItem.ScheduleInterval == ScheduleInterval.Once
                 ? ScheduledMigrationStatus.Completed
                 : ScheduledMigrationStatus.InQueue;
                ScheduledItem.CompletedOn = DateTime.Now;
                if (ScheduledHistory != null)
                {
                    ScheduledHistory.ScheduledMigrationStatus = ScheduledMigrationStatus.Completed;
                    ScheduledHistory.CompletedOn = DateTime.Now;
                    await MigrationHistoryManager.UpdateScheduledHistoryAsync(ScheduledHistory);
                }
                await MigrationHistoryManager.UpdateScheduledItemAsync(ScheduledItem);

                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.IncrementalUpdate
                });

                PublishMessages();
                NotifyMigrationCompleted();
                ShowMigrationCompleteDialog();
            }
        }

        /// <summary>
        /// Always refreshes the recent sessions. Jobs run by a master job or belonging to a Teams
        /// module announce completion with the job itself; other jobs ask the schedule list to
        /// reload, and that last publish is not awaited.
        /// </summary>
        private void PublishMessages()
        {
            EventAggregator.PublishOnUIThread(new UpdateRecentSessions { IsUpdate = true });
            if (ScheduledItem.IsRunByMasterJob || IsTeamsModule())
                EventAggregator.PublishOnUIThread(new ScheduledMigrationCompletedMessage { ScheduledItem = ScheduledItem });
            else
                EventAggregator.PublishOnUIThreadAsync(new UpdateScheduledMigrationsMessage(true));
        }

       
            

        /// <summary>
        /// Checks the screen's MigrationModule, not the job's, against the same five Teams values
        /// that IsJobBelongsToTeamsModule uses.
        /// </summary>
        private bool IsTeamsModule()
        {
            return (MigrationModule == MigrationModule.MigrateToTeams_TeamsToTeams
                || MigrationModule == MigrationModule.MigrateToTeams_ContentMigration
                || MigrationModule == MigrationModule.MigrateToTeams_SlackToTeams
                || MigrationModule == MigrationModule.MigrateToTeams_SlackContentToTeams)
                || MigrationModule == MigrationModule.MigrateToTeams_SPToTeams;
        }

        /// <summary>
        /// Exports the selected SharePoint items with the saved export options. Only the source
        /// connection gets fresh cookies, and SelectedSourceItems pairs each key with its object
        /// type. Because IsExportJob holds, the IncrementalUpdate rows the export sends are stored
        /// without being counted.
        /// </summary>
        public async Task StartExport()
        {
            try
            {
                NotifyMigrationStarted();
                PrepareMigrationConfig();
                BlockingCollectionHandle = Task.Run(StartListening);
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });

                await UpdateScheduledItem();
                MigrationConfig.SourceConnection = await CookieHelper.GetConnectionCookies(MigrationConfig.SourceConnection);

                var exportOptions = ScheduledItem.CopyOptions.DeserializeTo<SKModels.Migration.ExportOptions>();
                var selectedItemsKey = JsonConvert.DeserializeObject<List<KeyValuePair<string, SharePointSiteObject>>>(ScheduledItem.SelectedSourceItems);
                using (var exportService = new ExportService(MigrationBaseFactory, exportOptions))
                {
                    await exportService.StartExport(selectedItemsKey);
                }

                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;
                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.Export, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                IsBusy = false;
                ScheduledItem.MigrationStatus =
                 ScheduledItem.ScheduleInterval == ScheduleInterval.Once
                 ? ScheduledMigrationStatus.Completed
                 : ScheduledMigrationStatus.InQueue;
                ScheduledItem.CompletedOn = DateTime.Now;
                if (ScheduledHistory != null)
                {
                    ScheduledHistory.ScheduledMigrationStatus = ScheduledMigrationStatus.Completed;
                    ScheduledHistory.CompletedOn = DateTime.Now;
                    await MigrationHistoryManager.UpdateScheduledHistoryAsync(ScheduledHistory);
                }
                // The changed job is announced before it is saved, so bound views show the new
                // status.
                NotifyOfPropertyChange(() => ScheduledItem);
                await MigrationHistoryManager.UpdateScheduledItemAsync(ScheduledItem);

                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.IncrementalUpdate
                });

                PublishMessages();
                NotifyMigrationCompleted();
                ShowMigrationCompleteDialog();
            }
        }

        /// <summary>
        /// Imports spreadsheet rows into one SharePoint list. The options are kept in
        /// ImportExcelOptionsMessage, where CancelIfRequested reads them, and the target list comes
        /// from AditionalInfo.
        /// </summary>
        public async Task StartImportFromExcel()
        {
            try
            {
                NotifyMigrationStarted();
                PrepareMigrationConfig();
                BlockingCollectionHandle = Task.Run(StartListening);
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.CreateOnly
                });

                await UpdateScheduledItem();

                MigrationConfig.DestinationConnection = await CookieHelper.GetConnectionCookies(MigrationConfig.DestinationConnection);
                MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();

                ImportExcelOptionsMessage = ScheduledItem.CopyOptions.DeserializeTo<MessageType.ImportExcelOptionsMessage>();

                Resource selectedTargetList = JsonConvert.DeserializeObject<Resource>(ScheduledItem.AditionalInfo);

                // The two parts are joined with no separator, so Url needs its own leading slash:
                // a site URL ending in /sites/a and Url /Lists/b give /sites/a/Lists/b.
                string destinationUrl = selectedTargetList.SiteUrl + selectedTargetList.Url;

                using (var skMigrator = MigrationBaseFactory.GetInstance<ISKExcelToSPImporter>())
                    await skMigrator.ImportFromExcelSheetToSp(ScheduledItem.SelectedSourceItems, ImportExcelOptionsMessage, selectedTargetList, destinationUrl,
                      IoC.Get<Cyrenex.SPMigrator.Helper.ExcelUtility.IExcelManager>());

                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Completed;
                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.UserCancelled;
                //Add cancel status
                if (IsCancelledByBehaviour)
                {
                    await CnvrtStartedToCancel();
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message, MigrateAction.Export, SharePointSiteObject.Migration);
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationConfig.Report.MigrationStatus = MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                IsBusy = false;
                ScheduledItem.MigrationStatus =
                 ScheduledItem.ScheduleInterval == ScheduleInterval.Once
                 ? ScheduledMigrationStatus.Completed
                 : ScheduledMigrationStatus.InQueue;
                ScheduledItem.CompletedOn = DateTime.Now;
                if (ScheduledHistory != null)
                {
                    ScheduledHistory.ScheduledMigrationStatus = ScheduledMigrationStatus.Completed;
                    ScheduledHistory.CompletedOn = DateTime.Now;
                    await MigrationHistoryManager.UpdateScheduledHistoryAsync(ScheduledHistory);
                }
                await MigrationHistoryManager.UpdateScheduledItemAsync(ScheduledItem);

                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.IncrementalUpdate
                });

                PublishMessages();
                NotifyMigrationCompleted();
                ShowMigrationCompleteDialog();
            }
        }

        /// <summary>
        /// Fills SelectedResources for SharePoint migration jobs only: lists by id on the thread
        /// pool, webs by URL. Other modules and object types leave it unchanged; errors are logged,
        /// and IsBusy is always cleared.
        /// </summary>
        private async Task GetScheduledSharePointObjects(ScheduledItem item)
        {
            try
            {
                IsBusy = true;
                if (item.MigrationModule == MigrationModule.SharePointMigration)
                {
                    var spDataProvider = new SPDataProvider(ScheduledConfig.SourceConnection, ScheduledConfig.CurrentSourceWeb.SiteUrl, MigrationBaseFactory);
                    List<string> resources = JsonConvert.DeserializeObject<List<string>>(item.SelectedSourceItems);

                    switch (item.SharePointObect)
                    {
                        case SharePointSiteObject.List:
                            var lists = await Task.Run(() => spDataProvider.GetListsById(resources));
                            SelectedResources = new BindableCollection<object>(lists.
                            Select(s => ModelConverter.ToResource((SKListBase)s)).
                            Select(r => new ResourceNode(r, null)).ToList());
                            break;
                        case SharePointSiteObject.Web:
                            using (ISKWebMigrator skMigrator = MigrationBaseFactory.GetInstance<ISKWebMigrator>())
                            {
                                var webs = await skMigrator.GetWebsByUrl(ScheduledConfig.SourceConnection, resources);
                                SelectedResources = new BindableCollection<object>(webs.Select(s => ModelConverter.ToResource(s)).Select(r => new ResourceNode(r, null)));
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// OPen ulr from sessino explorer sp nodes
        /// </summary>
        /// <param name="resourceNode"></param>
        public void OpenUrl(ResourceNode resourceNode)
        {
            try
            {
                // Lists and libraries open their site URL joined to their relative Url with a
                // slash, other nodes open the site URL, and a node without a site URL opens
                // nothing.
                if (!string.IsNullOrEmpty(resourceNode.Resource.SiteUrl))
                {
                    if (resourceNode.Resource.NodeType == SharePointSiteObject.List || resourceNode.Resource.NodeType == SharePointSiteObject.Library)
                        Process.Start($"{resourceNode.Resource.SiteUrl}/{resourceNode.Resource.Url}");
                    else
                        Process.Start(resourceNode.Resource.SiteUrl);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Writes the given report straight to storage. It is async void, so the caller cannot wait
        /// for it or see its errors.
        /// </summary>
        public async void SaveTurboJobInfo(MigrationReportSaveEventArgs e)
        {
            await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
        }

        public void ResetProgressBar(ProgressBarResetEventArgs e)
        {

        }

        public void InitializeProgressBar(ProgressBarInitializer e)
        {
        }

        #endregion

        /// <summary>Hides this run's completion or failure dialog when it is closed.</summary>
        public void Handle(CloseDialogMessage message)
        {
            // A message whose ViewModelId belongs to another screen leaves this screen's dialogs
            // open, and an unknown dialog type changes nothing.
            if (message == null || message.ViewModelId != ViewModelId)
                return;
            if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                MigrationCompleteDialogVisibility = Visibility.Collapsed;
            else if (message.DialogType == typeof(ActionFailureDialogViewModel))
                ActionFailureDialogVisibility = Visibility.Collapsed;
        }
    }
}
