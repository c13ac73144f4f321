using System;

namespace Cyrenex.SPMigrator.Services.ScheduledMigration
{
    /// <summary>A daily schedule's settings: the time of day it runs.</summary>
    public class Daily
    {
        public TimeSpan Time { get; set; }
    }
}
