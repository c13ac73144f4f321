using System;

namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>A site collection read by a data-collection job, and its last sync (DateTime.MinValue: never synced).</summary>
    public class SiteCollection
    {
        public Guid Id { get; set; }
        public Guid JobId { get; set; }
        public string Url { get; set; }
        public DateTime LastSyncDate { get; set; }
        public DateTime LastSyncTime { get; set; }
        public Guid LastSyncedJobHistoryId { get; set; }
    }
}
