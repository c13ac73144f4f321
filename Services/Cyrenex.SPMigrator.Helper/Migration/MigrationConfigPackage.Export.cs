using System;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;

namespace Cyrenex.SPMigrator.Helper.Migration
{
    /// <summary>
    /// The source side of a run, the report its rows go into, and the progress-bar notices a
    /// screen follows.
    /// </summary>
    public partial class MigrationConfigPackage
    {
        public Connection SourceConnection { get; set; }

        /// <summary>The report of this run; its Id tags every row.</summary>
        public MigrationReport Report { get; set; }

        /// <summary>Raised with each row handed over with its report id (the screen saves it into that report).</summary>
        public event Action<TransferredItemSaveEventArgs> ItemSaveRequested;

        public event Action<ProgressBarResetEventArgs> ProgressBarReset;

        public event Action<ProgressBarInitializer> ProgressBarInitialized;

        /// <summary>Saves the row in the mode given, as NotifyItemTransferred(item, mode) does, and raises ItemSaveRequested.</summary>
        public void NotifyItemTransferred(TransferredItemSaveEventArgs e)
        {
            if (e?.Item == null)
                return;
            if (e.Item.SessionId == null && e.ReportId != Guid.Empty)
                e.Item.SessionId = e.ReportId;
            NotifyItemTransferred(e.Item, e.SaveMode);
            ItemSaveRequested?.Invoke(e);
        }

        public void NotifyResetProgressbar(ProgressBarResetEventArgs e)
        {
            ProgressBarReset?.Invoke(e);
        }

        public void NotifyInitializeProgressbar(ProgressBarInitializer e)
        {
            ProgressBarInitialized?.Invoke(e);
        }
    }
}
