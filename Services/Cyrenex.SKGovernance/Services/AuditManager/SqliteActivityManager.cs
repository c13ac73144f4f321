using Cyrenex.SPMigrator.Helper.ConfigPackage;

namespace Cyrenex.SKGovernance.Services.AuditManager
{
    /// <summary>
    /// The audit activities of a governance run kept in the local governance store (the run's data collection writes what SharePoint reports there).
    /// </summary>
    public class SqliteActivityManager : IAuditManager
    {
        public CyrenexBaseConfig CyrenexBaseConfig { get; set; }

        public void Dispose()
        {
        }
    }
}
