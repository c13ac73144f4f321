using Cyrenex.SPMigrator.Helper.ConfigPackage;

namespace Cyrenex.SKGovernance.Services.AuditManager
{
    /// <summary>
    /// The audit activities of a governance run kept in the Log Analytics workspace (SKConstant.IsLogAnalytics).
    /// </summary>
    public class LogAnalyticsWorkspace : IAuditManager
    {
        public CyrenexBaseConfig CyrenexBaseConfig { get; set; }

        public void Dispose()
        {
        }
    }
}
