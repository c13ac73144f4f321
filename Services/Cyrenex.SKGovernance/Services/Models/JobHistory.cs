using System;

namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>One run of a tenant-wide data-collection job (DateTime.MinValue: not started / not ended).</summary>
    public class JobHistory
    {
        public Guid Id { get; set; }
        public Guid JobId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
