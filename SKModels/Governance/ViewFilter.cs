using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.ViewModel;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// One stored filter of a governance view or chart: a column, an operator and the value
    /// (CustomValue, DateTime, IsChecked or the enum value EnumType names), joined to the
    /// filter before it by LogicalOperator.
    /// </summary>
    public class ViewFilter
    {
        public DataGridHeader SelectedColumn { get; set; }
        public FilterOperator FilterOperator { get; set; }
        public LogicalOperator LogicalOperator { get; set; }
        public string CustomValue { get; set; }
        public DateTime? DateTime { get; set; }
        public bool IsChecked { get; set; }
        /// <summary>Name of the member below that holds the filter's value for an enum column.</summary>
        public string EnumType { get; set; }
        public SPItemType SPItemType { get; set; }
        public SharingCapabilities SharingCapabilities { get; set; }
        public ListTemplateType ListTemplateType { get; set; }
        public AuditReportType AuditReportType { get; set; }
        public PrincipalType PrincipalType { get; set; }
        public BaseType BaseType { get; set; }
        public SizeMetric SizeMetric { get; set; }
        public SKDraftVisibilityType DraftVisibilityType { get; set; }
        public SKListPageRenderType PageRenderType { get; set; }
        public SPOConditionalAccessPolicyType SPOConditionalAccessPolicyType { get; set; }
        public List<AuditOperation> AuditOperations { get; set; }
        public RelationFilter RelationFilter { get; set; }
    }
}
