using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Inventory;
using Cyrenex.SPMigrator.SKModels.Migration;

namespace Cyrenex.SPMigrator.Helper.Migration
{
    /// <summary>
    /// The run's report and the queue its rows wait in: InitializeReport starts a new report and
    /// queue; every row notified from then on (NotifyItemTransferred) is queued with the report's id
    /// until FinishAddItems closes the queue. The screen drains TransferredItems into the history
    /// store while the migration runs.
    /// </summary>
    public partial class MigrationConfigPackage
    {
        private bool _queueHooked;

        /// <summary>Whether the run migrates through the Azure (turbo) import.</summary>
        public bool IsTurbo { get; set; }

        public SKSiteTemplateMappings SiteTemplateMappings { get; set; }

        public List<SKPeopleOrGroupInfo> PeopleOrGroupMappings { get; set; }

        /// <summary>The people and group mappings as saved text (JSON), as a scheduled master job keeps them.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string PeopleOrGroupInfo => PeopleOrGroupMappings == null ? null : Newtonsoft.Json.JsonConvert.SerializeObject(PeopleOrGroupMappings);

        public List<SKPermission> PermisssionLevelMappings { get; set; }

        /// <summary>The saved content type mappings (source to destination) of the lists a content run copies between.</summary>
        public Dictionary<SKModels.SharePoint.SKContentTypeBase, SKModels.SharePoint.SKContentTypeBase> ContentTypeMappings { get; set; }

        /// <summary>The saved column mappings of the lists a content run copies between.</summary>
        public List<SKFieldMappingInfo> ColumnMappings { get; set; }

        /// <summary>Rows of the current report waiting to be saved; closed by FinishAddItems.</summary>
        public BlockingCollection<TransferredItemSaveEventArgs> TransferredItems { get; private set; } = NewClosedQueue();

        /// <summary>The report's row queue as an inventory run fills it (the screen's StartInventoryListening saves them as inventory rows).</summary>
        public BlockingCollection<TransferredItemSaveEventArgs> InventoryItems => TransferredItems;

        /// <summary>Rows of the current SharePoint inventory waiting to be saved; the screen closes it when the inventory ends.</summary>
        public BlockingCollection<InventoryItemSaveEventArgs<SPInventoryItem>> SPInventoryItems { get; private set; } = new BlockingCollection<InventoryItemSaveEventArgs<SPInventoryItem>>();

        /// <summary>Queues an inventory row of the current report (a new row, or a batch when items are given).</summary>
        public void NotifySPInventoryItem(SPInventoryItem item, List<SPInventoryItem> items = null, SaveMode saveMode = SaveMode.New)
        {
            var report = Report;
            var queue = SPInventoryItems;
            if (report == null || queue.IsAddingCompleted)
                return;
            foreach (var row in items ?? new List<SPInventoryItem> { item })
                if (row.SessionId == null)
                    row.SessionId = report.Id;
            try
            {
                queue.Add(new InventoryItemSaveEventArgs<SPInventoryItem> { Item = items == null ? item : null, Items = items, ReportId = report.Id, SaveMode = saveMode });
            }
            catch (InvalidOperationException)
            {
                // The screen closed the queue meanwhile: the run is over.
            }
        }

        /// <summary>
        /// Queues an inventory row of the current report on the inventory queue (InventoryItems),
        /// stamped with the report's id when it has none.
        /// </summary>
        public void NotifyItemTransferred(InventoryItem item, SaveMode saveMode = SaveMode.INSERT)
        {
            var report = Report;
            var queue = InventoryItems;
            if (item == null || report == null || queue.IsAddingCompleted)
                return;
            if (item.SessionId == null || item.SessionId == Guid.Empty)
                item.SessionId = report.Id;
            try
            {
                queue.Add(new TransferredItemSaveEventArgs { InventoryItem = item, ReportId = report.Id, SaveMode = saveMode });
            }
            catch (InvalidOperationException)
            {
                // The screen closed the queue meanwhile: the run is over.
            }
        }

        /// <summary>
        /// Starts the report of a new session (its tallies at zero) and opens a new row queue.
        /// The module is the one given, or this run's MigrationModule.
        /// </summary>
        public void InitializeReport(MigrationSessionType sessionType = MigrationSessionType.Migration, MigrationModule? module = null)
        {
            Report = new MigrationReport
            {
                Module = module ?? MigrationModule,
                SessionType = sessionType,
                Status = MigrationConclusion.InProgress,
                IsTurboMode = IsTurbo,
                StartTime = DateTime.Now,
                SourceName = SourceConnection?.SiteName,
                SourceUrl = SourceConnection?.SiteUrl,
                DestinationName = DestinationConnection?.SiteName,
                DestinationUrl = DestinationConnection?.SiteUrl
            };
            TransferredItems = new BlockingCollection<TransferredItemSaveEventArgs>();
            SPInventoryItems = new BlockingCollection<InventoryItemSaveEventArgs<SPInventoryItem>>();
            if (!_queueHooked)
            {
                _queueHooked = true;
                ItemTransferred += QueueTransferredItem;
            }
        }

        /// <summary>Closes the row queue: the screen's listener ends once the rows queued so far are saved.</summary>
        public void FinishAddItems()
        {
            if (!TransferredItems.IsAddingCompleted)
                TransferredItems.CompleteAdding();
        }

        private void QueueTransferredItem(TransferredItem item, SaveMode saveMode)
        {
            var queue = TransferredItems;
            var report = Report;
            if (report == null || queue.IsAddingCompleted)
                return;
            if (item.SessionId == null)
                item.SessionId = report.Id;
            try
            {
                queue.Add(new TransferredItemSaveEventArgs { Item = item, ReportId = report.Id, SaveMode = saveMode });
            }
            catch (InvalidOperationException)
            {
                // Closed meanwhile by FinishAddItems: the row stays in ReportItems only.
            }
        }

        private static BlockingCollection<TransferredItemSaveEventArgs> NewClosedQueue()
        {
            var queue = new BlockingCollection<TransferredItemSaveEventArgs>();
            queue.CompleteAdding();
            return queue;
        }
    }
}
