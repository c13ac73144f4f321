using Cyrenex.SPMigrator.Services.ScheduledMigration;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Asks for a tab listing the runs of one scheduled job; ScheduledMasterJobId is set when it
    /// was opened from a master job (zero otherwise).
    /// </summary>
    public class OpenScheduledHistoryMessage
    {
        public ScheduledItem ScheduledItem { get; set; }

        public int ScheduledMasterJobId { get; set; }

        public OpenScheduledHistoryMessage(ScheduledItem scheduledItem)
        {
            ScheduledItem = scheduledItem;
        }
    }
}
