using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Office365API;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    /// <summary>
    /// The editable form of a chart's saved settings (GraphInformation): what it reports on, its
    /// axes and their aggregates, the legend, the date range, and its filter rows as editable
    /// GovernanceViewFilters. ModelHelper converts between the two forms.
    /// </summary>
    public class GraphContext : PropertyChangedBase
    {
        private string name;
        private string selectedLegend;
        private string xName;
        private BindableCollection<GovernanceViewFilter> viewFilters;

        public Guid Id { get; set; }
        public Guid ReportItemId { get; set; }
        public string Name { get => name; set { name = value; NotifyOfPropertyChange(); } }
        public string Description { get; set; }
        public ReportModule ReportModule { get; set; }
        public string CustomModule { get; set; }
        public SPItemType ReportOn { get; set; }
        public ReportType ReportType { get; set; }
        public ChartControlType WidgeType { get; set; }
        public string XName { get => xName; set { xName = value; NotifyOfPropertyChange(); } }
        public string XAggregate { get; set; }
        public string YName { get; set; }
        public string YAggregate { get; set; }
        public string Y2Name { get; set; }
        public string Y2Aggregate { get; set; }
        public string SelectedLegend { get => selectedLegend; set { selectedLegend = value; NotifyOfPropertyChange(); } }
        public List<AuditOperation> AuditOperations { get; set; }
        public DateFilter DateFilter { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public BindableCollection<GovernanceViewFilter> ViewFilters { get => viewFilters; set { viewFilters = value; NotifyOfPropertyChange(); } }
    }
}
