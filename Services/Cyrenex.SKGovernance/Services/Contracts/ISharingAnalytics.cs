using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Contracts
{
    /// <summary>The sharing reports over the collected sites.</summary>
    public interface ISharingAnalytics : IDisposable
    {
        /// <summary>How many of the chosen sites allow each external sharing setting.</summary>
        Task<List<ActivityData>> GetSharingSettingsAndSitesCount(List<SMResource> resources);

        /// <summary>The webs or lists with the most sharing activities in the period, with the total over all of them.</summary>
        Task<TotalActivityCount<SMUser>> GetUsersWithHighestSharingActivity(List<SMResource> resources, AuditFilter filter);

        Task<TotalActivityCount<SMWeb>> GetSitesOrListsWithHighestSharingActivity(List<SMResource> resources, AuditFilter filter);
    }
}
