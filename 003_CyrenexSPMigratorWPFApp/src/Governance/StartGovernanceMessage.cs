using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    /// <summary>
    /// The governance home asks the governance tabs (ItemsViewModel) to open the reports of a
    /// connection: an open tab of the same connection is shown, or a new one is made for it.
    /// TenantId is the Microsoft 365 tenant of the connection's sign-in.
    /// </summary>
    public class StartGovernanceMessage
    {
        public Connection Connection { get; set; }
        public string TenantId { get; set; }
    }
}
