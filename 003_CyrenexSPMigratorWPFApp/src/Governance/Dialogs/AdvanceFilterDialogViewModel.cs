using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// The advanced filter of a governance grid (the activity search's "advanced search"): the
    /// conditions on the grid's columns. Filter closes it with Ok and the conditions as its data
    /// (a BindableCollection of GovernanceViewFilter); Reset leaves one empty condition.
    /// </summary>
    public class AdvanceFilterDialogViewModel : DialogBase
    {
        private readonly List<DataGridHeader> _columns;
        private BindableCollection<GovernanceViewFilter> viewFilters;

        public AdvanceFilterDialogViewModel(GovernanceConfigPackage governanceConfig, Guid parentId, List<DataGridHeader> columns, BindableCollection<GovernanceViewFilter> viewFilters, List<AuditOperation> auditOperations, ReportItemType reportItemType)
        {
            GovernanceConfig = governanceConfig;
            ParentViewModelId = parentId;
            _columns = columns ?? new List<DataGridHeader>();
            AuditOperations = auditOperations;
            ReportItemType = reportItemType;
            PopupTitle = "Advanced filter";
            // The grid's conditions are copied, so Close leaves them as they were.
            ViewFilters = new BindableCollection<GovernanceViewFilter>(viewFilters ?? Enumerable.Empty<GovernanceViewFilter>());
            if (ViewFilters.Count == 0) Reset();
        }

        public List<AuditOperation> AuditOperations { get; }
        public ReportItemType ReportItemType { get; }

        public BindableCollection<GovernanceViewFilter> ViewFilters { get => viewFilters; set { viewFilters = value; NotifyOfPropertyChange(() => ViewFilters); } }

        /// <summary>One empty condition on the grid's columns.</summary>
        public void Reset()
        {
            ViewFilters = new BindableCollection<GovernanceViewFilter> { new GovernanceViewFilter(_columns) };
        }

        /// <summary>Ok with the conditions that name a column (an empty first one clears the grid's filter).</summary>
        public void FilterAdvanceResults()
        {
            var chosen = ViewFilters.Where(f => f.SelectedColumn != null).ToList();
            Proceed(chosen.Count > 0 ? new BindableCollection<GovernanceViewFilter>(chosen) : new BindableCollection<GovernanceViewFilter>());
        }
    }
}
