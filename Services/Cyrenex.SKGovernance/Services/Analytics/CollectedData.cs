using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Analytics
{
    /// <summary>What the store holds for the site collections a report's resources belong to.</summary>
    internal static class CollectedData
    {
        /// <summary>The data of each distinct site collection of the resources that a job has collected (others are skipped).</summary>
        public static async Task<List<SiteCollectionData>> Of(ISqliteManager store, List<SMResource> resources)
        {
            var result = new List<SiteCollectionData>();
            foreach (var siteId in (resources ?? new List<SMResource>()).Select(r => r.SiteId).Distinct())
            {
                var data = await store.GetSiteCollectionDataAsync(siteId);
                if (data != null)
                    result.Add(data);
            }
            return result;
        }

        /// <summary>The rows, cut to the filter's Limit (0 or no filter for all).</summary>
        public static List<T> Limit<T>(IEnumerable<T> rows, AuditFilter filter)
        {
            return (filter?.Limit > 0 ? rows.Take(filter.Limit) : rows).ToList();
        }
    }
}
