namespace Cyrenex.SPMigrator.Services.ScheduledMigration
{
    /// <summary>A run of one scheduled item as its history grid lists it (its outcome is MigrationStatus).</summary>
    public class ScheduledHistoryDetails : ScheduledHistoryView
    {
    }
}
