using System;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>Asks for the session report of one run, by the report's id.</summary>
    public class OpenScheduledSessionReport
    {
        public Guid ReportId { get; set; }

        public OpenScheduledSessionReport(Guid reportId)
        {
            ReportId = reportId;
        }
    }
}
