using Cyrenex.SPMigrator.Services.ScheduledMigration;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Asks for a tab showing one run (ScheduledHistory) of a scheduled job; ScheduledMasterJobId
    /// is set when the run was opened from a master job (zero otherwise).
    /// </summary>
    public class OpenScheduledSession
    {
        public ScheduledItem ScheduledItem { get; set; }

        public ScheduledHistory ScheduledHistory { get; set; }

        public int ScheduledMasterJobId { get; set; }

        public OpenScheduledSession(ScheduledItem scheduledItem, ScheduledHistory scheduledHistory)
        {
            ScheduledItem = scheduledItem;
            ScheduledHistory = scheduledHistory;
        }
    }
}
