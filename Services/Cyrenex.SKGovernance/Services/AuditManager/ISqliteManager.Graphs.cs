using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels.Governance;

namespace Cyrenex.SKGovernance.Services.AuditManager
{
    /// <summary>The saved charts (widgets) and the custom report modules that hold them.</summary>
    public partial interface ISqliteManager
    {
        Task<List<GraphInformation>> GetGraphsAsync();

        /// <summary>Adds the chart, or replaces the stored chart with its id.</summary>
        Task SaveGraphAsync(GraphInformation graph);

        Task DeleteGraphAsync(Guid id);

        Task<List<ReportItem>> GetReportItemsAsync();

        /// <summary>Adds the report module, or replaces the stored one with its id.</summary>
        Task SaveReportItemAsync(ReportItem reportItem);
    }
}
