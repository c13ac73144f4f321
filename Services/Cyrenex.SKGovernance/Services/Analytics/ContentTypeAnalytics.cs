using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Analytics
{
    /// <summary>Computes the content type reports from the local governance store.</summary>
    public class ContentTypeAnalytics : IContentTypeAnalytics
    {
        private readonly ISqliteManager _store;

        public ContentTypeAnalytics(ISqliteManager store)
        {
            _store = store;
        }

        public async Task<List<SPContentType>> GetContentTypes(List<SMResource> resources, AuditFilter filter)
        {
            var contentTypes = (await CollectedData.Of(_store, resources)).SelectMany(d => d.ContentTypes);
            return CollectedData.Limit(contentTypes.OrderBy(c => c.WebTitle).ThenBy(c => c.ListTitle).ThenBy(c => c.Name), filter);
        }

        /// <summary>
        /// The site and list columns of the chosen sites. The data collection stores sites, webs,
        /// lists, users, groups, permissions and content types, not the columns, so the stored data
        /// yields no rows.
        /// </summary>
        public Task<List<SPColumn>> GetSiteColumns(List<SMResource> resources, AuditFilter filter)
        {
            return Task.FromResult(new List<SPColumn>());
        }

        public void Dispose()
        {
        }
    }
}
