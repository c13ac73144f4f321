using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Contracts
{
    /// <summary>
    /// The site collection reports over the chosen resources, computed from what the
    /// data-collection jobs stored. The filter's Limit caps the rows (0 for all).
    /// </summary>
    public interface ISiteAnalytics : IDisposable
    {
        Task<List<SPWebProperties>> GetSubWebStatistics(List<SMResource> resources, AuditFilter filter, bool excludeRootWeb);

        Task<List<PropertyCount<SMResource>>> GetTopSitesWithActivities(List<SMResource> resources, AuditFilter filter);

        Task<List<SPO365TenantSite>> GetRecentActiveSites(List<SMResource> resources, AuditFilter filter);

        Task<List<SPO365TenantSite>> GetTopSitesWithVisitsAndUniqueViewsDetails(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<SMResource> resources, AuditFilter filter);

        Task<List<SPO365TenantSite>> GetTopSitesWithExternalAndOrphanUsersDetails(List<SMResource> resources, AuditFilter filter);

        /// <summary>Each site collection with its storage, webs, lists, libraries and items, largest first.</summary>
        Task<List<SPSiteProperties>> GetSiteStatistics(List<SMResource> resources, AuditFilter filter);

        /// <summary>Each site collection, IsActive when an item of it changed within the filter's period.</summary>
        Task<List<SPSiteProperties>> GetActiveAndInActiveSites(List<SMResource> resources, AuditFilter filter);
    }
}
