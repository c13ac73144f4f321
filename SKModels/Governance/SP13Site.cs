using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// A site collection with its administrators, the part every site row shares (a SharePoint
    /// 2013 farm's site reports this much; SPO365TenantSite adds the tenant's totals).
    /// </summary>
    public class SP13Site : SMResource
    {
        /// <summary>The primary and secondary site collection administrators.</summary>
        public SMUser Owner { get; set; }
        public SMUser SecondaryContact { get; set; }
    }
}
