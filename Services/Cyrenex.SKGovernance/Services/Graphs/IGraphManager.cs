using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SKGovernance.Services.Graphs
{
    /// <summary>
    /// The saved custom charts (widgets) of the governance screens, the custom report modules that
    /// hold them, and the series a chart draws, computed from what the data-collection jobs stored.
    /// </summary>
    public interface IGraphManager : IDisposable
    {
        Task<List<GraphInformation>> GetGraphsAsync();

        Task CreateGraphAsync(GraphInformation graph);

        /// <summary>Saves the chart's settings (a chart not stored yet is added).</summary>
        Task UpdateGraphAsync(GraphInformation graph);

        Task DeleteGraphAsync(Guid id);

        Task<List<ReportItem>> GetReportItemsAsync();

        Task AddOrUpdateReportItemAsync(ReportItem reportItem);

        /// <summary>
        /// The chart's series over the resources' collected site collections: the rows of what it
        /// reports on, grouped by its X column, each group's value the Y aggregate (a second
        /// series for Y2 when it has one); a chart of activities reads the sites' audit rows. Kinds the
        /// collection does not gather give no points.
        /// </summary>
        Task<List<ActivityData>> GetGraphDataAsync(GraphInformation graph, List<SMResource> resources);
    }
}
