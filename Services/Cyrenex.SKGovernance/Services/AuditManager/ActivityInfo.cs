using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SKGovernance.Services.AuditManager
{
    /// <summary>
    /// One point of an audit activity chart: the X value as read from the audit store (text) and
    /// the kind of that value.
    /// </summary>
    public class ActivityInfo
    {
        public string XValue { get; set; }
        public ControlType ControlType { get; set; }
    }
}
