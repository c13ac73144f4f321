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
    /// <summary>Computes the document reports from the local governance store.</summary>
    public class DocumentsAnalytics : IDocumentsAnalytics
    {
        private readonly IListAnalytics _lists;

        public DocumentsAnalytics(IListAnalytics lists)
        {
            _lists = lists;
        }

        public async Task<List<SPListProperties>> GetTopLibrariesWithHighestDocuments(List<SMResource> resources, AuditFilter filter)
        {
            // Every list and library as the list reports read them, unlimited; the filter's Limit applies to the libraries.
            var all = await _lists.GetListProperties(resources, null);
            return CollectedData.Limit(all.Where(l => l.BaseType == BaseType.DocumentLibrary && l.TotalFileCount > 0)
                                          .OrderByDescending(l => l.TotalFileCount).ThenBy(l => l.ListTitle), filter);
        }

        public void Dispose()
        {
        }
    }
}
