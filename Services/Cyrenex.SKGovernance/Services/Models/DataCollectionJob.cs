using System;

namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>
    /// A governance data-collection job as the local store keeps it: the site collection (or tenant)
    /// it reads, its schedule and where it stands.
    /// </summary>
    public class DataCollectionJob
    {
        public Guid Id { get; set; }
        /// <summary>The site collection's id, or the tenant id for a tenant-wide or central-admin job.</summary>
        public string SiteColId { get; set; }
        public string SiteColUrl { get; set; }
        public bool IsEntireTenantSync { get; set; }
        public bool IsCentralAdmin { get; set; }
        /// <summary>A deleted job stays in the store, marked, until its data is cleared.</summary>
        public bool IsSoftDelete { get; set; }
        public ScheduledJobStatus Status { get; set; }
        public GovernanceScheduleInterval ScheduleInterval { get; set; }
        /// <summary>The interval's settings as JSON (Hourly, Daily, Weekly or Monthly).</summary>
        public string IntervalConfiguration { get; set; }
        public DateTime ScheduledDate { get; set; }
        /// <summary>UTC; DateTime.MinValue before the first run.</summary>
        public DateTime StartsFrom { get; set; }
        /// <summary>UTC; DateTime.MinValue for no end.</summary>
        public DateTime EndsOn { get; set; }
        /// <summary>UTC; DateTime.MinValue when it never ran.</summary>
        public DateTime LastRan { get; set; }
        /// <summary>The machine the job runs on.</summary>
        public string MachineId { get; set; }
        public string UserId { get; set; }
        /// <summary>The user name, encrypted.</summary>
        public string UserName { get; set; }
    }
}
