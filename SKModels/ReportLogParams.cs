using System;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// What an exception log entry of a report row carries.
    /// </summary>
    public class ReportLogParams
    {
        /// <summary>The exception met.</summary>
        public Exception Ex { get; set; }
    }
}
