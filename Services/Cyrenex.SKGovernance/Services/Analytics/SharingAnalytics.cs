using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Analytics
{
    /// <summary>Sharing reports read from the data the collection jobs stored (ISqliteManager).</summary>
    public class SharingAnalytics : ISharingAnalytics
    {
        private readonly ISqliteManager _store;

        public SharingAnalytics(ISqliteManager store)
        {
            _store = store;
        }

        /// <summary>
        /// One slice a sharing setting a collected site has (named by the setting's description,
        /// e.g. "Anyone"), counting its sites; settings no site has are left out.
        /// </summary>
        public async Task<List<ActivityData>> GetSharingSettingsAndSitesCount(List<SMResource> resources)
        {
            var settings = (await CollectedData.Of(_store, resources))
                .GroupBy(d => d.Site.SharingCapability)
                .OrderBy(g => g.Key)
                .Select(g => new ActivityCount { Name = g.Key.GetEnumDescription(), Count = g.Count() })
                .ToList();
            return new List<ActivityData> { new ActivityData { Name = "External sharing settings", Activities = settings } };
        }

        /// <summary>
        /// The users who shared the most. Activities are recorded only in the tenant's audit log, which the data collection
        /// does not gather: the stored data yields no rows and a total of 0.
        /// </summary>
        public Task<TotalActivityCount<SMUser>> GetUsersWithHighestSharingActivity(List<SMResource> resources, AuditFilter filter)
        {
            return Task.FromResult(new TotalActivityCount<SMUser>());
        }

        /// <summary>
        /// Sharing activities (links created, invitations sent) are recorded only in the tenant's
        /// audit log, which the data collection does not gather: the stored data yields no rows and a
        /// total of 0.
        /// </summary>
        public Task<TotalActivityCount<SMWeb>> GetSitesOrListsWithHighestSharingActivity(List<SMResource> resources, AuditFilter filter)
        {
            return Task.FromResult(new TotalActivityCount<SMWeb>());
        }

        public void Dispose()
        {
        }
    }
}
