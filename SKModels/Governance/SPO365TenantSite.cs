using System;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A site collection of the tenant as a data-collection job last read it.</summary>
    public class SPO365TenantSite : SMResource
    {
        /// <summary>Bytes held by the files of all its libraries.</summary>
        public long StorageUsed { get; set; }
        public int WebsCount { get; set; }
        public DateTime LastSyncDate { get; set; }
    }
}
