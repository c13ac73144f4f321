using Cyrenex.SKGovernance.Services.Models;
using System;

namespace Cyrenex.SPMigrator.Services.ScheduledMigration
{
    /// <summary>
    /// An hourly schedule's settings: every Hours hours, or, when Interval is Day, every Hours days
    /// at Time. Shared by scheduled migrations and governance data-collection jobs.
    /// </summary>
    public class Hourly
    {
        public TimeSpan Time { get; set; }

        public int Hours { get; set; }

        public GovernanceInterval Interval { get; set; }
    }
}
