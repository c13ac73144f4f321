using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Contracts
{
    /// <summary>
    /// The permission reports over the chosen resources, computed from the unique permissions the
    /// data-collection jobs stored.
    /// </summary>
    public interface ISecurityAnalytics : IDisposable
    {
        /// <summary>
        /// One series whose points are the permission levels and how often each is given.
        /// distinctPrincipals counts a principal once a level; includeLimitedAccess keeps the
        /// "Limited Access" level SharePoint gives on its own.
        /// </summary>
        Task<List<ActivityData>> GetPermissionLevelUsage(Connection connection, List<SMResource> resources, bool distinctPrincipals, bool includeLimitedAccess);

        /// <summary>The webs holding objects with unique permissions, most such objects first (the filter's Limit caps the rows).</summary>
        Task<List<ResourcePermissionUsage>> GetSitePermissionUsages(Connection connection, List<SMResource> resources, AuditFilter filter);

        /// <summary>The lists and libraries holding items with unique permissions, most such items first.</summary>
        Task<TotalActivityCount<SMResource>> GetTopSPObjectsWithHighestActivities(List<SMResource> resources, AuditFilter filter);

        Task<List<ResourcePermissionUsage>> GetListPermissionUsages(Connection connection, List<SMResource> resources);
    }
}
