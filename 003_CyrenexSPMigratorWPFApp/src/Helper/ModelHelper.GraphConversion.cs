/*
 * Builds a fixed set of default permissions-summary chart definitions and converts chart
 * definitions between two shapes: the flat GraphInformation/ViewFilter form and the bindable
 * GraphContext/GovernanceViewFilter form. ToGraphInformation sends each GovernanceViewFilter
 * through PrepareViewFilter, which calls itself on nested relation filters and turns selected
 * multi-select items back into AuditOperation values. ToGraphContext and CloneGraphContext go the
 * other way through PrepareGovernanceViewFilter, which needs the caller's column headers and
 * filter operators. Audit operations are carried as a list on the flat side, and as a single value
 * plus multi-select items on the bindable side. The three top-level conversions catch any
 * exception and return an empty object instead of throwing.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Helper;
using Office365API = Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {
        /// <summary>
        /// Returns eight new templates, all on the PermissionsSummary module with a Last30Days date
        /// filter. Each one gets a fresh Guid, so two calls give the same charts with different
        /// Ids.
        /// </summary>
        public static List<GraphInformation> GetDefaultUserGroupTemplates()
        {
            List<GraphInformation> graphInformations = new List<GraphInformation>();

            // A pie chart with no view filter, where the "Internal vs External" legend splits the
            // activity count into two slices.
            GraphInformation graphInformation1 = new GraphInformation()
            {
                Name = "Internal and External user activities",
                ReportModule = ReportModule.PermissionsSummary,
                ReportOn = Office365API.SPItemType.UserActivity,
                WidgeType = ChartControlType.Pie,
                ReportType = ReportType.NoSQL,
                XName = "Activity Date",
                YName = "Activities",
                YAggregate = "Count",
                SelectedLegend = "Internal vs External",
                DateFilter = DateFilter.Last30Days,
                Id = Guid.NewGuid()
            };
            graphInformations.Add(graphInformation1);

            // The only template whose filter targets a Boolean-typed column. The comparison value
            // is carried in IsChecked = true, not in CustomValue.
            GraphInformation graphInformation2 = new GraphInformation()
            {
                Name = "Top external users with highest activities",
                ReportModule = ReportModule.PermissionsSummary,
                ReportOn = Office365API.SPItemType.UserActivity,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.NoSQL,
                XName = "User Name",
                YName = "Activities",
                YAggregate = "Count",
                ViewFilters = new List<ViewFilter>() { new ViewFilter() { SelectedColumn = new Cyrenex.SPMigrator.SKModels.ViewModel.DataGridHeader { Name = "Is External User", ControlType = SGFieldType.Boolean }, FilterOperator = FilterOperator.EqualTo, IsChecked = true } },
                DateFilter = DateFilter.Last30Days,
                Id = Guid.NewGuid()
            };
            graphInformations.Add(graphInformation2);

            // This has the same X axis and aggregate as the previous template. The difference is
            // that the "Activity" legend splits each user's bar by activity type, and no filter is
            // applied.
            GraphInformation graphInformation3 = new GraphInformation()
            {
                Name = "User activities by activity type",
                ReportModule = ReportModule.PermissionsSummary,
                ReportOn = Office365API.SPItemType.UserActivity,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.NoSQL,
                XName = "User Name",
                YName = "Activities",
                YAggregate = "Count",
                SelectedLegend = "Activity",
                DateFilter = DateFilter.Last30Days,
                Id = Guid.NewGuid()
            };
            graphInformations.Add(graphInformation3);

            // This has no legend and no view filter, so each department yields one column with its
            // total activity count.
            GraphInformation graphInformation4 = new GraphInformation()
            {
                Name = "Top Departments with highest activities",
                ReportModule = ReportModule.PermissionsSummary,
                ReportOn = Office365API.SPItemType.UserActivity,
                WidgeType = ChartControlType.Column,
                ReportType = ReportType.NoSQL,
                XName = "Department",
                YName = "Activities",
                YAggregate = "Count",
                DateFilter = DateFilter.Last30Days,
                Id = Guid.NewGuid()
            };
            graphInformations.Add(graphInformation4);

            // This template reports on GroupActivity rather than UserActivity. Its filter compares
            // the "Target User/Group Type" column, which has no ControlType set, against the text
            // "SharePointGroup" through CustomValue.
            GraphInformation graphInformation5 = new GraphInformation()
            {
                Name = "Group activities",
                ReportModule = ReportModule.PermissionsSummary,
                ReportOn = Office365API.SPItemType.GroupActivity,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.NoSQL,
                XName = "Target User/Group Name",
                YName = "Activities",
                YAggregate = "Count",
                SelectedLegend = "Activity",
                DateFilter = DateFilter.Last30Days,
                ViewFilters = new List<ViewFilter>() { new ViewFilter() { SelectedColumn = new Cyrenex.SPMigrator.SKModels.ViewModel.DataGridHeader { Name = "Target User/Group Type" }, FilterOperator = FilterOperator.EqualTo, CustomValue = "SharePointGroup" } },
                Id = Guid.NewGuid()
            };
            graphInformations.Add(graphInformation5);

            // This is a SQL report, not NoSQL, and it sets no YAggregate. Its Y axis names a count
            // column directly.
            GraphInformation graphInformation6 = new GraphInformation()
            {
                Name = "Top Groups with highest users",
                ReportModule = ReportModule.PermissionsSummary,
                ReportOn = Office365API.SPItemType.GroupActivity,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.SQL,
                XName = "Group Name",
                YName = "Users Count",
                SelectedLegend = "Is External User",
                DateFilter = DateFilter.Last30Days,
                Id = Guid.NewGuid()
            };
            graphInformations.Add(graphInformation6);

            // This is also a SQL report with no YAggregate and no legend, so one bar is drawn per
            // user name.
            GraphInformation graphInformation7 = new GraphInformation()
            {
                Name = "Top Users and groups count",
                ReportModule = ReportModule.PermissionsSummary,
                ReportOn = Office365API.SPItemType.UserActivity,
                WidgeType = ChartControlType.Bar,
                ReportType = ReportType.SQL,
                XName = "User Name",
                YName = "Groups Count",
                DateFilter = DateFilter.Last30Days,
                Id = Guid.NewGuid()
            };
            graphInformations.Add(graphInformation7);

            // This SQL report does set YAggregate to "Count", unlike the two SQL templates before
            // it.
            GraphInformation graphInformation9 = new GraphInformation()
            {
                Name = "Principal type and count",
                ReportModule = ReportModule.PermissionsSummary,
                ReportOn = Office365API.SPItemType.UserActivity,
                ReportType = ReportType.SQL,
                WidgeType = ChartControlType.Column,
                XName = "Principal type",
                YName = "User Objects",
                YAggregate = "Count",
                DateFilter = DateFilter.Last30Days,
                Id = Guid.NewGuid()
            };
            graphInformations.Add(graphInformation9);
            return graphInformations;
        }

        /// <summary>
        /// A null source returns an empty GraphInformation rather than null. Its Id is then
        /// Guid.Empty, and callers can check for that.
        /// </summary>
        public static GraphInformation ToGraphInformation(this GraphContext graphInformation)
        {
            try
            {
                if (graphInformation != null)
                {
                    var information = new GraphInformation();
                    information.Id = graphInformation.Id;
                    information.ReportItemId = graphInformation.ReportItemId;
                    information.Name = graphInformation.Name;
                    information.XName = graphInformation.XName;
                    information.YName = graphInformation.YName;
                    information.Y2Name = graphInformation.Y2Name;
                    information.ReportOn = graphInformation.ReportOn;
                    information.ReportType = graphInformation.ReportType;
                    information.XAggregate = graphInformation.XAggregate;
                    information.YAggregate = graphInformation.YAggregate;
                    information.Y2Aggregate = graphInformation.Y2Aggregate;
                    information.SelectedLegend = graphInformation.SelectedLegend;
                    information.WidgeType = graphInformation.WidgeType;
                    information.ReportModule = graphInformation.ReportModule;
                    information.Description = graphInformation.Description;
                    information.CustomModule = graphInformation.CustomModule;
                    information.AuditOperations = graphInformation.AuditOperations;
                    information.DateFilter = graphInformation.DateFilter;
                    information.FromDate = graphInformation.FromDate;
                    information.ToDate = graphInformation.ToDate;
                    // A null filter list and an empty one both become null, not an empty list.
                    // Each filter is converted through PrepareViewFilter, and ToList forces that
                    // work inside the try block, so a failure there ends in the catch.
                    information.ViewFilters = graphInformation.ViewFilters?.Count > 0 ? graphInformation.ViewFilters.Select(s => PrepareViewFilter(s)).ToList() : null;
                    return information;
                }
                return new GraphInformation();
            }
            catch (System.Exception)
            {
                // Any exception during the copy throws away the partly built object. The caller
                // gets a blank definition instead.
                return new GraphInformation();
            }
        }

        /// <summary>
        /// Maps one bindable filter back to the flat ViewFilter. IsSelected becomes IsChecked, and
        /// the SK-prefixed enum properties drop their prefix. The method has no null check on
        /// viewFilter itself, so a null entry throws and ToGraphInformation's catch handles it.
        /// </summary>
        public static ViewFilter PrepareViewFilter(GovernanceViewFilter viewFilter)
        {
            return new ViewFilter
            {
                CustomValue = viewFilter.CustomValue,
                DateTime = viewFilter.DateTime,
                FilterOperator = viewFilter.FilterOperator,
                IsChecked = viewFilter.IsSelected,
                LogicalOperator = viewFilter.LogicalOperator,
                SelectedColumn = viewFilter.SelectedColumn != null ? CloneViewFilter(viewFilter.SelectedColumn) : new Cyrenex.SPMigrator.SKModels.ViewModel.DataGridHeader(),
                SharingCapabilities = viewFilter.SharingCapabilities,
                SPItemType = viewFilter.SPItemType,
                ListTemplateType = viewFilter.ListTemplateType,
                AuditReportType = viewFilter.AuditReportType,
                PrincipalType = viewFilter.PrincipalType,
                BaseType = viewFilter.BaseType,
                SizeMetric = viewFilter.SizeMetric,
                AuditOperations = PrepareAuditOperations(viewFilter),
                RelationFilter = viewFilter.GovernanceRelationFilter?.GovernanceViewFilters.Count > 0 ? new RelationFilter { ViewFilters = viewFilter.GovernanceRelationFilter?.GovernanceViewFilters?.Select(s => PrepareViewFilter(s)).ToList(), SPItemType = viewFilter.GovernanceRelationFilter.SPItemType } : null,
                EnumType = viewFilter.EnumType,
                DraftVisibilityType = viewFilter.SKDraftVisibilityType,
                PageRenderType = viewFilter.SKListPageRenderType,
                SPOConditionalAccessPolicyType = viewFilter.SPOConditionalAccessPolicyType,
            };
        }
        /// <summary>
        /// Rebuilds the audit operation list for a flat filter. Each selected multi-select item's
        /// DataItem text is turned back into an AuditOperation by SKHelper.GetEnumFromDescription,
        /// which reverses the EnumHelper.GetEnumDescription text used when the items were built.
        /// </summary>
        private static List<AuditOperation> PrepareAuditOperations(GovernanceViewFilter viewFilter)
        {
            try
            {
                // Example: with no selected items and AuditOperation set to EmptyItem, the result
                // is an empty list. With no selected items and a real operation set, the result is
                // a one-element list holding that operation.
                if (viewFilter.SelectedMultiSelectComboBoxItems?.Count > 0)
                {
                    return viewFilter.SelectedMultiSelectComboBoxItems.Select(s => SKHelper.GetEnumFromDescription<AuditOperation>(s.DataItem.ToString())).ToList();
                }
                else
                {
                    return viewFilter.AuditOperation != AuditOperation.EmptyItem ? new List<AuditOperation>() { viewFilter.AuditOperation } : new List<AuditOperation>();
                }
            }
            catch (Exception)
            {
                // If any item fails, for instance through a null DataItem, the whole selection is
                // dropped. The method returns an empty list, not a partial one.
                return new List<AuditOperation>();
            }
        }
        /// <summary>
        /// Returns the DataItem text of each selected multi-select item. If there is no selection
        /// or any item fails, it returns an empty list.
        /// </summary>
        private static List<string> GetSelectedMultiComboBoxValues(GovernanceViewFilter viewFilter)
        {
            try
            {
                if (viewFilter.SelectedMultiSelectComboBoxItems?.Count > 0)
                {
                    return viewFilter.SelectedMultiSelectComboBoxItems.Select(s => s.DataItem.ToString()).ToList();
                }
                else
                {
                    return new List<string>();
                }
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }
        /// <summary>
        /// Makes a new GraphContext from an existing one. The scalar settings are copied, and each
        /// view filter is rebuilt through PrepareGovernanceViewFilter with the supplied headers and
        /// operators. A null graphContext throws inside the try block and produces an empty
        /// GraphContext.
        /// </summary>
        public static GraphContext CloneGraphContext(this GraphContext graphContext, IEnumerable<DataGridHeader> dataGridHeaders, IEnumerable<FilterOperator> filterOperators)
        {
            try
            {
                var information = new GraphContext()
                {
                    Id = graphContext.Id,
                    ReportItemId = graphContext.ReportItemId,
                    Name = graphContext.Name,
                    XName = graphContext.XName,
                    YName = graphContext.YName,
                    Y2Name = graphContext.Y2Name,
                    ReportOn = graphContext.ReportOn,
                    ReportType = graphContext.ReportType,
                    XAggregate = graphContext.XAggregate,
                    YAggregate = graphContext.YAggregate,
                    Y2Aggregate = graphContext.Y2Aggregate,
                    SelectedLegend = graphContext.SelectedLegend,
                    WidgeType = graphContext.WidgeType,
                    ReportModule = graphContext.ReportModule,
                    Description = graphContext.Description,
                    CustomModule = graphContext.CustomModule,
                    AuditOperations = graphContext.AuditOperations,
                    DateFilter = graphContext.DateFilter,
                    FromDate = graphContext.FromDate,
                    ToDate = graphContext.ToDate,
                    ViewFilters = graphContext.ViewFilters?.Count > 0 ? new BindableCollection<GovernanceViewFilter>(graphContext.ViewFilters.Select(s => PrepareGovernanceViewFilter(s, dataGridHeaders, filterOperators))) : null,
                };
                return information;
            }
            catch (System.Exception)
            {
                return new GraphContext();
            }
        }

        /// <summary>
        /// The reverse of ToGraphInformation. The flat definition becomes an editable GraphContext
        /// whose filters are bound to the given column headers and operator choices. A null or
        /// failing input gives a blank GraphContext.
        /// </summary>
        public static GraphContext ToGraphContext(this GraphInformation graphInformation, IEnumerable<DataGridHeader> dataGridHeaders, IEnumerable<FilterOperator> filterOperators)

        {
            try
            {
                var graphContext = new GraphContext()
                {
                    Id = graphInformation.Id,
                    ReportItemId = graphInformation.ReportItemId,
                    Name = graphInformation.Name,
                    XName = graphInformation.XName,
                    YName = graphInformation.YName,
                    Y2Name = graphInformation.Y2Name,
                    ReportOn = graphInformation.ReportOn,
                    ReportType = graphInformation.ReportType,
                    XAggregate = graphInformation.XAggregate,
                    YAggregate = graphInformation.YAggregate,
                    Y2Aggregate = graphInformation.Y2Aggregate,
                    SelectedLegend = graphInformation.SelectedLegend,
                    WidgeType = graphInformation.WidgeType,
                    ReportModule = graphInformation.ReportModule,
                    Description = graphInformation.Description,
                    CustomModule = graphInformation.CustomModule,
                    AuditOperations = graphInformation.AuditOperations,
                    DateFilter = graphInformation.DateFilter,
                    FromDate = graphInformation.FromDate,
                    ToDate = graphInformation.ToDate,
                    ViewFilters = graphInformation.ViewFilters?.Count > 0 ? new BindableCollection<GovernanceViewFilter>(graphInformation.ViewFilters.Select(s => PrepareGovernanceViewFilter(s, dataGridHeaders, filterOperators))) : null,
                };
                return graphContext;
            }
            catch (System.Exception)
            {
                return new GraphContext();
            }
        }
        /// <summary>
        /// Builds the editable filter. The full audit operation list goes into
        /// SelectedMultiSelectComboBoxItems, while AuditOperation holds only its first entry.
        /// PrepareViewFilter reads the multi-select items first, so a round trip keeps every
        /// operation, not just the first.
        /// </summary>
        public static GovernanceViewFilter PrepareGovernanceViewFilter(this ViewFilter viewFilter, IEnumerable<DataGridHeader> dataGridHeaders, IEnumerable<FilterOperator> filterOperators)
        {
            // The headers are handed to the GovernanceViewFilter constructor. The operators are
            // copied into a new BindableCollection for each filter, so editing one filter's
            // operator list does not touch another filter's list.
            var GovernanceViewFilter = new GovernanceViewFilter(dataGridHeaders)
            {
                AuditOperation = viewFilter.AuditOperations?.Count > 0 ? viewFilter.AuditOperations.FirstOrDefault() : AuditOperation.EmptyItem,
                FilterOperators = new BindableCollection<FilterOperator>(filterOperators),
                CustomValue = viewFilter.CustomValue,
                FilterOperator = viewFilter.FilterOperator,
                DateTime = viewFilter.DateTime,
                IsSelected = viewFilter.IsChecked,
                GovernanceRelationFilter = viewFilter.RelationFilter != null ? PrepareRelationFilter(viewFilter.RelationFilter, filterOperators) : null,
                ListTemplateType = viewFilter.ListTemplateType,
                LogicalOperator = viewFilter.LogicalOperator,
                SharingCapabilities = viewFilter.SharingCapabilities,
                SizeMetric = viewFilter.SizeMetric,
                SPItemType = viewFilter.SPItemType,
                AuditReportType = viewFilter.AuditReportType,
                BaseType = viewFilter.BaseType,
                EnumType = viewFilter.EnumType,
                PrincipalType = viewFilter.PrincipalType,
                SPOConditionalAccessPolicyType = viewFilter.SPOConditionalAccessPolicyType,
                SKListPageRenderType = viewFilter.PageRenderType,
                SKDraftVisibilityType = viewFilter.DraftVisibilityType,
                MultiSelectComboBoxItems = PrepareMultiComboBoxitems(),
                SelectedMultiSelectComboBoxItems = PrepareSelectedMultiComboBoxitems(viewFilter.AuditOperations),
                SelectedColumn = viewFilter.SelectedColumn != null ? CloneViewFilter(viewFilter.SelectedColumn) : new Cyrenex.SPMigrator.SKModels.ViewModel.DataGridHeader()
            };
            // This overwrites the EnumType copied from the source, so the value saved with the
            // filter is not used. Because SelectedColumn is never null at this point, only a null
            // Name can pass null into the lookup, and that returns null.
            GovernanceViewFilter.EnumType = GetViewFilterEnumAsString(GovernanceViewFilter.SelectedColumn?.Name);

            return GovernanceViewFilter;
        }

        /// <summary>
        /// Each option uses the operation's description as DataItem and its enum member name as Id.
        /// </summary>
        private static BindableCollection<MultiSelectComboBoxItem> PrepareMultiComboBoxitems()
        {
            var items = GetAuditOperations(ReportItemType.PermissionsGraph);
            return new BindableCollection<MultiSelectComboBoxItem>(items.Select(s => new MultiSelectComboBoxItem { DataItem = EnumHelper.GetEnumDescription(s), Id = s.ToString() }));
        }

        /// <summary>
        /// Builds the selected items in the same DataItem/Id form as the option list. A null
        /// operation list gives an empty collection.
        /// </summary>
        private static BindableCollection<MultiSelectComboBoxItem> PrepareSelectedMultiComboBoxitems(List<AuditOperation> auditOperations)
        {
            return auditOperations != null ? new BindableCollection<MultiSelectComboBoxItem>(auditOperations.Select(s => new MultiSelectComboBoxItem { DataItem = EnumHelper.GetEnumDescription(s), Id = s.ToString() })) : new BindableCollection<MultiSelectComboBoxItem>();
        }

        /// <summary>
        /// An overload for plain strings, in which each string serves as both DataItem and Id. A
        /// null list gives an empty collection.
        /// </summary>
        private static BindableCollection<MultiSelectComboBoxItem> PrepareMultiComboBoxitems(List<string> multiComboBoxItems)
        {
            return multiComboBoxItems != null ? new BindableCollection<MultiSelectComboBoxItem>(multiComboBoxItems.Select(s => new MultiSelectComboBoxItem { DataItem = s.ToString(), Id = s.ToString() })) : new BindableCollection<MultiSelectComboBoxItem>();
        }

        /// <summary>
        /// Maps a column's display name to the name of the GovernanceViewFilter property that holds
        /// its enum value. For example, "Activity" gives "AuditOperation", and both sharing columns
        /// give "SharingCapabilities".
        /// </summary>
        public static string GetViewFilterEnumAsString(string name)
        {
            switch (name)
            {
                case "Content Shared with":
                case "Site Defined Content Shared with":
                    return nameof(GovernanceViewFilter.SharingCapabilities);
                case "Activity":
                    return nameof(GovernanceViewFilter.AuditOperation);
                case "Activity On":
                    return nameof(GovernanceViewFilter.SPItemType);
                case "Record type":
                    return nameof(GovernanceViewFilter.AuditReportType);
                case "Principal type":
                    return nameof(GovernanceViewFilter.PrincipalType);
                case "List Template":
                    return nameof(GovernanceViewFilter.ListTemplateType);
                case "Base Type":
                    return nameof(GovernanceViewFilter.BaseType);
                // These two cases return fixed strings instead of using nameof on a
                // GovernanceViewFilter property.
                case "Draft Item Security":
                    return "SKDraftVisibility";
                case "Page Render Type":
                    return "PageRenderType";
                case "Conditional Access Policy":
                    return nameof(GovernanceViewFilter.SPOConditionalAccessPolicyType);
                default:
                    // Names that are not listed, including null, come back unchanged. A column
                    // with no enum mapping therefore gets its own display name as EnumType.
                    return name;
            }
        }
    }
}
