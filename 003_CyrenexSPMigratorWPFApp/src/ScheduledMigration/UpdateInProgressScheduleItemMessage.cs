using Cyrenex.SPMigrator.Services.ScheduledMigration;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Published by the scheduling home screen when it starts a due job: the job and the
    /// in-progress row made for this run, so the master job screens can move it to running.
    /// </summary>
    public class UpdateInProgressScheduleItemMessage
    {
        public ScheduledItem ScheduledItem { get; set; }

        public ScheduledHistoryView ScheduledHistoryView { get; set; }
    }
}
