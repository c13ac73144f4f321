using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    /// <summary>
    /// One editable filter row of a governance report (the form of a saved ViewFilter): the column
    /// it tests (picked from Columns), the operator and the value, which is typed text or a date,
    /// or one of the enum values EnumType names for the column (ModelHelper.GetViewFilterEnumAsString),
    /// how the row joins the next, and, for a relation report, the filters of the related items.
    /// An activity column takes several audit operations through the multi-select items.
    /// </summary>
    public class GovernanceViewFilter : PropertyChangedBase
    {
        private DataGridHeader selectedColumn;
        private BindableCollection<FilterOperator> filterOperators = new BindableCollection<FilterOperator>();
        private FilterOperator filterOperator;
        private LogicalOperator logicalOperator;
        private string customValue;
        private DateTime? dateTime;
        private bool isSelected;
        private string enumType;
        private SPItemType spItemType;
        private SharingCapabilities sharingCapabilities;
        private ListTemplateType listTemplateType;
        private AuditReportType auditReportType;
        private AuditOperation auditOperation;
        private PrincipalType principalType;
        private List<PrincipalType> principalTypes;
        private BaseType baseType;
        private SizeMetric sizeMetric;
        private SKDraftVisibilityType skDraftVisibilityType;
        private SKListPageRenderType skListPageRenderType;
        private SPOConditionalAccessPolicyType spoConditionalAccessPolicyType;
        private GovernanceRelationFilter governanceRelationFilter;
        private BindableCollection<MultiSelectComboBoxItem> multiSelectComboBoxItems = new BindableCollection<MultiSelectComboBoxItem>();
        private BindableCollection<MultiSelectComboBoxItem> selectedMultiSelectComboBoxItems = new BindableCollection<MultiSelectComboBoxItem>();

        /// <summary>dataGridHeaders: the columns of the report the row may test.</summary>
        public GovernanceViewFilter(IEnumerable<DataGridHeader> dataGridHeaders)
        {
            Columns = new BindableCollection<DataGridHeader>(dataGridHeaders ?? new List<DataGridHeader>());
        }

        public BindableCollection<DataGridHeader> Columns { get; }

        public DataGridHeader SelectedColumn { get => selectedColumn; set { selectedColumn = value; NotifyOfPropertyChange(); } }
        public BindableCollection<FilterOperator> FilterOperators { get => filterOperators; set { filterOperators = value; NotifyOfPropertyChange(); } }
        public FilterOperator FilterOperator { get => filterOperator; set { filterOperator = value; NotifyOfPropertyChange(); } }
        public LogicalOperator LogicalOperator { get => logicalOperator; set { logicalOperator = value; NotifyOfPropertyChange(); } }
        public string CustomValue { get => customValue; set { customValue = value; NotifyOfPropertyChange(); } }
        public DateTime? DateTime { get => dateTime; set { dateTime = value; NotifyOfPropertyChange(); } }
        /// <summary>Whether the row takes part in the report (the saved filter's IsChecked).</summary>
        public bool IsSelected { get => isSelected; set { isSelected = value; NotifyOfPropertyChange(); } }
        /// <summary>The member of this row that holds its value when the column takes an enum value.</summary>
        public string EnumType { get => enumType; set { enumType = value; NotifyOfPropertyChange(); } }
        public SPItemType SPItemType { get => spItemType; set { spItemType = value; NotifyOfPropertyChange(); } }
        public SharingCapabilities SharingCapabilities { get => sharingCapabilities; set { sharingCapabilities = value; NotifyOfPropertyChange(); } }
        public ListTemplateType ListTemplateType { get => listTemplateType; set { listTemplateType = value; NotifyOfPropertyChange(); } }
        public AuditReportType AuditReportType { get => auditReportType; set { auditReportType = value; NotifyOfPropertyChange(); } }
        public AuditOperation AuditOperation { get => auditOperation; set { auditOperation = value; NotifyOfPropertyChange(); } }
        public PrincipalType PrincipalType { get => principalType; set { principalType = value; NotifyOfPropertyChange(); } }
        /// <summary>The principal types the row offers for a principal type column.</summary>
        public List<PrincipalType> PrincipalTypes { get => principalTypes; set { principalTypes = value; NotifyOfPropertyChange(); } }
        public BaseType BaseType { get => baseType; set { baseType = value; NotifyOfPropertyChange(); } }
        public SizeMetric SizeMetric { get => sizeMetric; set { sizeMetric = value; NotifyOfPropertyChange(); } }
        public SKDraftVisibilityType SKDraftVisibilityType { get => skDraftVisibilityType; set { skDraftVisibilityType = value; NotifyOfPropertyChange(); } }
        public SKListPageRenderType SKListPageRenderType { get => skListPageRenderType; set { skListPageRenderType = value; NotifyOfPropertyChange(); } }
        public SPOConditionalAccessPolicyType SPOConditionalAccessPolicyType { get => spoConditionalAccessPolicyType; set { spoConditionalAccessPolicyType = value; NotifyOfPropertyChange(); } }
        public GovernanceRelationFilter GovernanceRelationFilter { get => governanceRelationFilter; set { governanceRelationFilter = value; NotifyOfPropertyChange(); } }
        /// <summary>The audit operations an activity column offers.</summary>
        public BindableCollection<MultiSelectComboBoxItem> MultiSelectComboBoxItems { get => multiSelectComboBoxItems; set { multiSelectComboBoxItems = value; NotifyOfPropertyChange(); } }
        /// <summary>The audit operations picked; they win over the single AuditOperation.</summary>
        public BindableCollection<MultiSelectComboBoxItem> SelectedMultiSelectComboBoxItems { get => selectedMultiSelectComboBoxItems; set { selectedMultiSelectComboBoxItems = value; NotifyOfPropertyChange(); } }
    }
}
