using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// The report of one security manager session: the actions taken, shown when a toast's Open
    /// button is pressed.
    /// </summary>
    public class SecurityManagerSessionReport
    {
        public Guid Id { get; set; }
        public SecurityActionType ActionType { get; set; }
        public SecuritySessionType SessionType { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        /// <summary>The rows reported while the session ran.</summary>
        public List<SMTransferredItem> Items { get; set; } = new List<SMTransferredItem>();
    }
}
