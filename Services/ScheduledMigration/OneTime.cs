using System;

namespace Cyrenex.SPMigrator.Services.ScheduledMigration
{
    /// <summary>
    /// A one-time schedule's settings: it runs at SchduleDate, or, when ParentId is set, after the
    /// job with that id (ParentName is its title) has completed.
    /// </summary>
    public class OneTime
    {
        public int ParentId { get; set; }

        public string ParentName { get; set; }

        public DateTime SchduleDate { get; set; }
    }
}
