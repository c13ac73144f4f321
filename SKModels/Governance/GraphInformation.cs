using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Office365API;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// A governance chart (widget) as stored: what it reports on, its axes and their
    /// aggregates, the chart kind, the date range and the filters.
    /// </summary>
    public class GraphInformation
    {
        public Guid Id { get; set; }
        public Guid ReportItemId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public ReportModule ReportModule { get; set; }
        public string CustomModule { get; set; }
        public SPItemType ReportOn { get; set; }
        public ReportType ReportType { get; set; }
        public ChartControlType WidgeType { get; set; }
        public string XName { get; set; }
        public string XAggregate { get; set; }
        public string YName { get; set; }
        public string YAggregate { get; set; }
        public string Y2Name { get; set; }
        public string Y2Aggregate { get; set; }
        public string SelectedLegend { get; set; }
        public List<AuditOperation> AuditOperations { get; set; }
        public DateFilter DateFilter { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public List<ViewFilter> ViewFilters { get; set; }
    }
}
