using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Contracts
{
    /// <summary>
    /// The dashboard's totals over the chosen resources, computed from what the data-collection
    /// jobs stored for their site collections (a site collection never collected counts nothing).
    /// </summary>
    public interface IStatistics
    {
        Task<int> GetSitesCount(List<SMResource> resources);

        /// <summary>Users of the site collections, each counted once.</summary>
        Task<int> GetActiveUsers(List<SMResource> resources);

        /// <summary>Activities of the filter's period in the site collections.</summary>
        Task<long> GetActivitiesCount(List<SMResource> resources, AuditFilter filter);

        /// <summary>Webs of the site collections, their root webs included.</summary>
        Task<int> GetWebsCount(List<SMResource> resources);

        /// <summary>External users (guests); distinct counts a guest of several site collections once.</summary>
        Task<int> GetExternalPrincipalsCount(List<SMResource> resources, bool distinct);

        /// <summary>Bytes held by the files of the site collections.</summary>
        Task<long> GetSitesTotalStorage(List<SMResource> resources);

        /// <summary>Totals of lists (ListsCount), libraries (LibraryCount) and their items (ItemsCount).</summary>
        Task<SPO365Web> GetListAndLibrariesCount(List<SMResource> resources);

        Task<List<SPWebProperties>> GetTopWebsbySize(List<SMResource> resources, AuditFilter filter);

        Task<List<SPO365TenantSite>> GetTopSitesbySize(List<SMResource> resources, AuditFilter filter);
    }
}
