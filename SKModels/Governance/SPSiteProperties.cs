using System;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// A site collection as the site reports show it: its totals (storage, webs, lists, libraries,
    /// items), when its content last changed and whether that was within the report's period.
    /// </summary>
    public class SPSiteProperties : SPO365TenantSite
    {
        /// <summary>Webs of the site collection, its root web included.</summary>
        public int TotalWebsCount { get; set; }
        /// <summary>Its content changed within the report's period.</summary>
        public bool IsActive { get; set; }
    }
}
