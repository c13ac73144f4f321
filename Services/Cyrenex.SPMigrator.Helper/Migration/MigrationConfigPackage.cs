using System;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.Helper.Migration
{
    /// <summary>
    /// The context of one migration run: its connections, template and current webs, and the
    /// report it writes. Every report row the run notifies is kept in ReportItems and raised
    /// through ItemTransferred, so the screen (or a test) can follow and read the outcome.
    /// </summary>
    public partial class MigrationConfigPackage : CyrenexBaseConfig
    {
        private readonly object _reportLock = new object();
        private readonly List<TransferredItem> _reportItems = new List<TransferredItem>();
        private double _migratedSize;
        private readonly List<SMTransferredItem> _smReportItems = new List<SMTransferredItem>();

        public MigrationModule MigrationModule { get; set; }

        public ActionType ActionType { get; set; }

        /// <summary>The run's action (another name of ActionType).</summary>
        public ActionType Action
        {
            get { return ActionType; }
            set { ActionType = value; }
        }

        /// <summary>What the run adds to its report's file name ("_PostCheck" for a post-migration check).</summary>
        public string AppendToFileName { get; set; }

        public Connection DestinationConnection { get; set; }

        public AlfrescoConnection AlfrescoConnection { get; set; }

        /// <summary>People of the Alfresco source, read once at the start of a migration.</summary>
        public List<AlfrescoPerson> AlfrescoUsers { get; set; } = new List<AlfrescoPerson>();

        public SKWebInfo CurrentSourceWeb { get; set; }

        public SKWebInfo CurrentDestinationWeb { get; set; }

        public bool IsSp2010Source { get; set; }

        /// <summary>Token grouping the items of this run so they can be rolled back together.</summary>
        public string ItemRollBackToken { get; set; }

        /// <summary>Keys of the site objects created in this run.</summary>
        public List<string> ProcessedObjects { get; set; } = new List<string>();

        public SKMigrationTemplate Template { get; set; }

        /// <summary>Raised for every report row notified, with the mode it was saved in.</summary>
        public event Action<TransferredItem, SaveMode> ItemTransferred;

        /// <summary>Raised with each progress message.</summary>
        public event Action<string> ProgressChanged;

        /// <summary>The last progress message.</summary>
        public string ProgressMessage { get; private set; }

        /// <summary>Bytes of content migrated so far.</summary>
        public double MigratedSize
        {
            get { lock (_reportLock) return _migratedSize; }
        }

        /// <summary>A copy of the report rows, in the order they were first notified.</summary>
        public List<TransferredItem> ReportItems
        {
            get { lock (_reportLock) return _reportItems.ToList(); }
        }

        /// <summary>
        /// Saves a report row. An insert adds the row. Other modes update it: the same row object
        /// is kept (it was changed in place); a new object for an item already reported (same
        /// source id and path) takes the old row's place; anything else is added.
        /// </summary>
        public void NotifyItemTransferred(TransferredItem item, SaveMode saveMode = SaveMode.INSERT)
        {
            if (item == null)
                return;
            lock (_reportLock)
            {
                if (!_reportItems.Contains(item))
                {
                    int index = saveMode == SaveMode.INSERT || string.IsNullOrEmpty(item.SourceObjectId) ? -1
                        : _reportItems.FindIndex(r => r.SourceObjectId == item.SourceObjectId && string.Equals(r.SourcePath, item.SourcePath, StringComparison.OrdinalIgnoreCase));
                    if (index >= 0)
                        _reportItems[index] = item;
                    else
                        _reportItems.Add(item);
                }
            }
            ItemTransferred?.Invoke(item, saveMode);
        }

        public void NotifyItemTransferred(List<TransferredItem> items, SaveMode saveMode = SaveMode.INSERT)
        {
            foreach (var item in items ?? new List<TransferredItem>())
                NotifyItemTransferred(item, saveMode);
        }

        /// <summary>Raised for every security manager report row notified.</summary>
        public event Action<SMTransferredItem> SMItemTransferred;

        /// <summary>Security manager report rows of this run, in the order they were notified.</summary>
        public List<SMTransferredItem> SMReportItems
        {
            get { lock (_reportLock) return _smReportItems.ToList(); }
        }

        /// <summary>The Security Manager session now running (or last run): the toast's Open button shows it.</summary>
        public SecurityManagerSessionReport SecurityMangerReport { get; set; }

        /// <summary>Saves a security manager report row and raises SMItemTransferred.</summary>
        public void NotifySMItemTransferred(SMTransferredItem item)
        {
            if (item == null)
                return;
            lock (_reportLock)
                _smReportItems.Add(item);
            SMItemTransferred?.Invoke(item);
        }

        public void NotifyProgress(string message)
        {
            ProgressMessage = message;
            Logger?.LogInfoMessage(message);
            ProgressChanged?.Invoke(message);
            Notifier?.NotifyProgress(message);
        }

        /// <summary>The screen following the run: it hears each progress message and each failure of an action as a whole.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public Cyrenex.SPMigrator.Helper.Notification.INotifier Notifier { get; set; }

        /// <summary>The kind of the scheduled job a run started by the scheduler (MigrationModule.Scheduled) carries out.</summary>
        public MigrationModule ScheduledMigrationModule { get; set; }

        /// <summary>The part of the module the run carries out (saved with a scheduled job and restored when it runs).</summary>
        public MigrationSubModule SubModule { get; set; }

        /// <summary>The file system's accounts a file-system import maps (read once a run, see IFSPrincipalManager).</summary>
        public List<FSUserOrGroupInfo> FSUserOrGroups { get; set; }

        /// <summary>Adds the size of a migrated file to the run's total.</summary>
        public void SetItemSize(double size)
        {
            lock (_reportLock)
                _migratedSize += size;
        }
    }
}
