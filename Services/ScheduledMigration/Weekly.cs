using System;

namespace Cyrenex.SPMigrator.Services.ScheduledMigration
{
    /// <summary>A weekly schedule's settings: the weekday and time of day it runs.</summary>
    public class Weekly
    {
        public TimeSpan Time { get; set; }

        public DayOfWeek Day { get; set; }
    }
}
