using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Contracts
{
    /// <summary>The document reports over the chosen resources, computed from what the data-collection jobs stored.</summary>
    public interface IDocumentsAnalytics : IDisposable
    {
        /// <summary>The libraries holding documents, most documents first (the filter's Limit caps the rows).</summary>
        Task<List<SPListProperties>> GetTopLibrariesWithHighestDocuments(List<SMResource> resources, AuditFilter filter);
    }
}
