using System;

namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>One run of a data-collection job over one site collection (DateTime.MinValue: not started / not ended).</summary>
    public class SiteCollectionJobHistory
    {
        public Guid Id { get; set; }
        public Guid JobId { get; set; }
        public Guid SiteColJobId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
