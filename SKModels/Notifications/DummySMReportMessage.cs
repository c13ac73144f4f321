using System;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.SKModels.Notifications
{
    /// <summary>
    /// What a notification keeps of the security manager report its toast opens: the session
    /// report, and the screen it came from.
    /// </summary>
    public class DummySMReportMessage
    {
        public SecurityManagerSessionReport SecuritySessionReport { get; set; }

        public Guid ParentViewModelId { get; set; }
    }
}
