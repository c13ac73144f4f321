using Cyrenex.SPMigrator.SKModels.Migration;
using System;

namespace Cyrenex.SPMigrator.SKModels.Events
{
    /// <summary>A migration report to save (SaveMode.New/Create: its first write) or update.</summary>
    public class MigrationReportSaveEventArgs : EventArgs
    {
        public MigrationReport Report { get; set; }
        public SaveMode SaveMode { get; set; }
        /// <summary>The kind of object the run works on (Import, Sql ...).</summary>
        public SharePointSiteObject ControlType { get; set; }
    }
}
