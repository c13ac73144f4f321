using System;

namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>The saved report of one migration run; its rows refer to it by Id.</summary>
    public class MigrationReport
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public MigrationModule Module { get; set; }

        public MigrationSessionType SessionType { get; set; }

        /// <summary>The screen (view model id) that ran the session.</summary>
        public Guid CorrelationId { get; set; }

        public MigrationConclusion Status { get; set; }

        public bool IsTurboMode { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public string SourceName { get; set; }

        public string SourceUrl { get; set; }

        public string DestinationName { get; set; }

        public string DestinationUrl { get; set; }

        // Tallies of the rows saved into the report.
        public int Success { get; set; }

        public int Warning { get; set; }

        public int Error { get; set; }

        public int PartiallyCopied { get; set; }

        public int ItemCount { get; set; }

        public int SiteObjectCount { get; set; }

        public int ItemsProcessed { get; set; }

        public bool IsInventoryCompleted { get; set; }

        /// <summary>Megabytes of content migrated.</summary>
        public double Size { get; set; }
    }
}
