using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.ScheduledMigration
{
    /// <summary>A run of a scheduled item with its job's name, module and object, as the job lists show it.</summary>
    public class ScheduledHistoryView : ScheduledHistory
    {
        public string Name { get; set; }

        public MigrationModule MigrationModule { get; set; }

        public SharePointSiteObject SharePointObect { get; set; }

        /// <summary>The stored run behind this row.</summary>
        public ScheduledHistory ToHistory()
        {
            return new ScheduledHistory
            {
                Id = Id,
                ScheduledItemId = ScheduledItemId,
                ReportId = ReportId,
                StartedOn = StartedOn,
                CompletedOn = CompletedOn,
                ScheduledMigrationStatus = ScheduledMigrationStatus,
                MigrationStatus = MigrationStatus
            };
        }
    }
}
