using System;
using Cyrenex.SPMigrator.Helper.ConfigPackage;

namespace Cyrenex.SKGovernance.Services.AuditManager
{
    /// <summary>
    /// Where a governance run keeps the audit activities it gathers: the local store
    /// (SqliteActivityManager) or the Log Analytics workspace (LogAnalyticsWorkspace, when
    /// SKConstant.IsLogAnalytics is set). A scheduler batch registers one of them in its scope.
    /// </summary>
    public interface IAuditManager : IDisposable
    {
        CyrenexBaseConfig CyrenexBaseConfig { get; set; }
    }
}
