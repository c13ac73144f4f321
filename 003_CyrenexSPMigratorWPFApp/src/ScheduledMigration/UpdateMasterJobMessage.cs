using System;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>A master job's totals, as its screen counts them, for the master job list.</summary>
    public class UpdateMasterJobMessage
    {
        public int MasterJobId { get; set; }

        public int OverDueJobsCount { get; set; }

        public int ScheduledJobsCount { get; set; }

        public int RunningJobsCount { get; set; }

        public DateTime? LastRunDate { get; set; }
    }
}
