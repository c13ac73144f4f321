using Cyrenex.SPMigrator.SKModels;
using System;

namespace Cyrenex.SPMigrator.Services.ScheduledMigration
{
    /// <summary>One run of a scheduled item, pointing at the run's migration report.</summary>
    public class ScheduledHistory
    {
        public int Id { get; set; }

        public int ScheduledItemId { get; set; }

        public Guid ReportId { get; set; }

        public DateTime StartedOn { get; set; }

        public DateTime CompletedOn { get; set; }

        public ScheduledMigrationStatus ScheduledMigrationStatus { get; set; }

        /// <summary>The run's outcome (Completed, Failed, UserCancelled ...), once it has ended.</summary>
        public MigrationStatus MigrationStatus { get; set; } = MigrationStatus.NotSet;
    }
}
