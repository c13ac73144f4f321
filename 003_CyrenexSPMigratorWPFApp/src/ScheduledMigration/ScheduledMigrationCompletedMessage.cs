using Cyrenex.SPMigrator.Services.ScheduledMigration;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>Published when a scheduled job's run has finished.</summary>
    public class ScheduledMigrationCompletedMessage
    {
        public ScheduledItem ScheduledItem { get; set; }
    }
}
