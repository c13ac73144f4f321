using System;

namespace Cyrenex.SPMigrator.Services.ScheduledMigration
{
    /// <summary>
    /// A monthly schedule's settings: it runs on SchduleDate's day of the month, at SchduleDate's
    /// time of day (Time holds the same time for the pickers).
    /// </summary>
    public class Monthly
    {
        public TimeSpan Time { get; set; }

        public DateTime SchduleDate { get; set; }
    }
}
