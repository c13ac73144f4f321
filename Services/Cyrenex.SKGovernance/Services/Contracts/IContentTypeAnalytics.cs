using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Contracts
{
    /// <summary>The content type reports over the chosen resources, computed from what the data-collection jobs stored.</summary>
    public interface IContentTypeAnalytics : IDisposable
    {
        /// <summary>The content types of the webs and lists, by web, list and name (the filter's Limit caps the rows).</summary>
        Task<List<SPContentType>> GetContentTypes(List<SMResource> resources, AuditFilter filter);

        Task<List<SPColumn>> GetSiteColumns(List<SMResource> resources, AuditFilter filter);
    }
}
