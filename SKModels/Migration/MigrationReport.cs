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

        /// <summary>The end time as the scheduled run sets it (the same value as EndTime).</summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public DateTime Ended
        {
            get => EndTime ?? default(DateTime);
            set => EndTime = value;
        }

        /// <summary>The run's state as its screen last set it (running, completed, cancelled, failed).</summary>
        public MigrationStatus MigrationStatus { get; set; }

        /// <summary>The kinds of system the run read from and wrote to.</summary>
        public EnvironmentType SourceType { get; set; }

        public EnvironmentType DestinationType { get; set; }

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
