/*
 * Builds editable filter objects for governance relation reports and supplies their option lists.
 * A stored relation filter becomes a GovernanceRelationFilter whose child filters each get a fresh
 * column list from GetFilterColumns for the relation's item type, with the selected column copied
 * by CloneViewFilter. PrepareGovernanceViewFilter copies an existing filter and reaches nested
 * relation filters through CloneRelationFilter. PrepareComboBoxItems, PrepareFilterOperators and
 * GetFilterColumns map a column name, field type or item type to the values a filter row can
 * offer. Nothing is kept between calls; each call returns new objects.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Helper;
using Cyrenex.SPMigrator.SKModels.Office365API;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {

        /// <summary>
        /// Extension on a stored RelationFilter. Every child ViewFilter is converted with the
        /// relation's SPItemType, so all children share one kind of column list even if a child's
        /// own SPItemType differs.
        /// </summary>
        private static GovernanceRelationFilter PrepareRelationFilter(this RelationFilter relationFilter, IEnumerable<FilterOperator> filterOperators)
        {
            var rf = new GovernanceRelationFilter
            {

                SPItemType = relationFilter.SPItemType,
                GovernanceViewFilters = relationFilter.ViewFilters?.Count > 0 ? new BindableCollection<GovernanceViewFilter>(relationFilter.ViewFilters.Select(s => PrepareRelationGovernanceViewFilter(s, filterOperators, relationFilter.SPItemType))) : null

            };
            return rf;
        }

        /// <summary>
        /// Copies an existing filter onto the given column and operator lists. The selected column
        /// is rebuilt by CloneViewFilter, so editing the copy's header leaves the source's header
        /// untouched.
        /// </summary>
        public static GovernanceViewFilter PrepareGovernanceViewFilter(this GovernanceViewFilter governanceViewFilter, IEnumerable<DataGridHeader> dataGridHeaders, IEnumerable<FilterOperator> filterOperators)
        {
            return new GovernanceViewFilter(dataGridHeaders)
            {
                FilterOperators = new BindableCollection<FilterOperator>(filterOperators),
                CustomValue = governanceViewFilter.CustomValue,
                FilterOperator = governanceViewFilter.FilterOperator,
                EnumType = governanceViewFilter.EnumType,
                DateTime = governanceViewFilter.DateTime,
                AuditOperation=governanceViewFilter.AuditOperation,
                GovernanceRelationFilter = governanceViewFilter.GovernanceRelationFilter != null ? CloneRelationFilter(governanceViewFilter.GovernanceRelationFilter, filterOperators) : null,
                IsSelected = governanceViewFilter.IsSelected,
                ListTemplateType = governanceViewFilter.ListTemplateType,
                LogicalOperator = governanceViewFilter.LogicalOperator,
                SelectedColumn = governanceViewFilter.SelectedColumn != null ? CloneViewFilter(governanceViewFilter.SelectedColumn) : new DataGridHeader(),
                SharingCapabilities = governanceViewFilter.SharingCapabilities,
                SizeMetric = governanceViewFilter.SizeMetric,
                SPItemType = governanceViewFilter.SPItemType,
                PrincipalType = governanceViewFilter.PrincipalType,
                BaseType = governanceViewFilter.BaseType,
                AuditReportType = governanceViewFilter.AuditReportType,
                SPOConditionalAccessPolicyType = governanceViewFilter.SPOConditionalAccessPolicyType,
                SKListPageRenderType = governanceViewFilter.SKListPageRenderType,
                PrincipalTypes=governanceViewFilter.PrincipalTypes,
                SKDraftVisibilityType = governanceViewFilter.SKDraftVisibilityType,
                MultiSelectComboBoxItems = governanceViewFilter.MultiSelectComboBoxItems,
                SelectedMultiSelectComboBoxItems = governanceViewFilter.SelectedMultiSelectComboBoxItems
            };
        }

        /// <summary>
        /// Works like PrepareRelationFilter but reads an existing GovernanceRelationFilter. The
        /// children come from the GovernanceViewFilter overload, which does not set
        /// GovernanceRelationFilter, so the copied children carry no relation filter of their own.
        /// </summary>
        private static GovernanceRelationFilter CloneRelationFilter(GovernanceRelationFilter relationFilter, IEnumerable<FilterOperator> filterOperators)
        {
            var rf = new GovernanceRelationFilter
            {
                SPItemType = relationFilter.SPItemType,
                GovernanceViewFilters = relationFilter.GovernanceViewFilters?.Count > 0 ? new BindableCollection<GovernanceViewFilter>(relationFilter.GovernanceViewFilters.Select(s => PrepareRelationGovernanceViewFilter(s, filterOperators, relationFilter.SPItemType))) : null
            };
            return rf;
        }

        /// <summary>
        /// Converts a stored ViewFilter. The column list is built from the sPItemType argument with
        /// skipSelectAll true, so no default entries come first, while the filter's own SPItemType
        /// is copied from the source. Property names differ between the models: IsChecked becomes
        /// IsSelected, PageRenderType becomes SKListPageRenderType and DraftVisibilityType becomes
        /// SKDraftVisibilityType. AuditOperation, PrincipalTypes and the multi-select items are not
        /// set and keep their defaults.
        /// </summary>
        public static GovernanceViewFilter PrepareRelationGovernanceViewFilter(ViewFilter governanceViewFilter, IEnumerable<FilterOperator> filterOperators, SPItemType sPItemType)
        {
            var gf = new GovernanceViewFilter(GetFilterColumns(sPItemType, ReportType.Relation, true))
            {
                FilterOperators = new BindableCollection<FilterOperator>(filterOperators),
                CustomValue = governanceViewFilter.CustomValue,
                FilterOperator = governanceViewFilter.FilterOperator,
                EnumType = governanceViewFilter.EnumType,
                DateTime = governanceViewFilter.DateTime,
                IsSelected = governanceViewFilter.IsChecked,
                ListTemplateType = governanceViewFilter.ListTemplateType,
                LogicalOperator = governanceViewFilter.LogicalOperator,
                SelectedColumn = governanceViewFilter.SelectedColumn != null ? CloneViewFilter(governanceViewFilter.SelectedColumn) : new DataGridHeader(),
                SharingCapabilities = governanceViewFilter.SharingCapabilities,
                SizeMetric = governanceViewFilter.SizeMetric,
                SPItemType = governanceViewFilter.SPItemType,
                PrincipalType = governanceViewFilter.PrincipalType,
                BaseType = governanceViewFilter.BaseType,
                AuditReportType = governanceViewFilter.AuditReportType,
                SPOConditionalAccessPolicyType = governanceViewFilter.SPOConditionalAccessPolicyType,
                SKListPageRenderType = governanceViewFilter.PageRenderType,
                SKDraftVisibilityType = governanceViewFilter.DraftVisibilityType
            };
            return gf;
        }

        /// <summary>
        /// Same copy as PrepareGovernanceViewFilter, except that the columns are rebuilt from
        /// sPItemType as relation columns and GovernanceRelationFilter is not copied.
        /// </summary>
        public static GovernanceViewFilter PrepareRelationGovernanceViewFilter(GovernanceViewFilter governanceViewFilter, IEnumerable<FilterOperator> filterOperators, SPItemType sPItemType)
        {
            var gf = new GovernanceViewFilter(GetFilterColumns(sPItemType, ReportType.Relation, true))
            {
                FilterOperators = new BindableCollection<FilterOperator>(filterOperators),
                CustomValue = governanceViewFilter.CustomValue,
                FilterOperator = governanceViewFilter.FilterOperator,
                EnumType = governanceViewFilter.EnumType,
                DateTime = governanceViewFilter.DateTime,
                AuditOperation=governanceViewFilter.AuditOperation,
                IsSelected = governanceViewFilter.IsSelected,
                ListTemplateType = governanceViewFilter.ListTemplateType,
                LogicalOperator = governanceViewFilter.LogicalOperator,
                SelectedColumn = governanceViewFilter.SelectedColumn != null ? CloneViewFilter(governanceViewFilter.SelectedColumn) : new DataGridHeader(),
                SharingCapabilities = governanceViewFilter.SharingCapabilities,
                SizeMetric = governanceViewFilter.SizeMetric,
                SPItemType = governanceViewFilter.SPItemType,
                PrincipalType = governanceViewFilter.PrincipalType,
                BaseType = governanceViewFilter.BaseType,
                AuditReportType = governanceViewFilter.AuditReportType,
                SPOConditionalAccessPolicyType = governanceViewFilter.SPOConditionalAccessPolicyType,
                SKListPageRenderType = governanceViewFilter.SKListPageRenderType,
                PrincipalTypes = governanceViewFilter.PrincipalTypes,
                SKDraftVisibilityType = governanceViewFilter.SKDraftVisibilityType,
                MultiSelectComboBoxItems = governanceViewFilter.MultiSelectComboBoxItems,
                SelectedMultiSelectComboBoxItems = governanceViewFilter.SelectedMultiSelectComboBoxItems
            };
            return gf;
        }

        /// <summary>
        /// Copies only CanEnable, ColumnIndex, ControlType, IsSelected and Name into a new header;
        /// any other header property keeps its default.
        /// </summary>
        public static DataGridHeader CloneViewFilter(DataGridHeader dataGridHeader)
        {
            return new DataGridHeader
            {
                CanEnable = dataGridHeader.CanEnable,
                ColumnIndex = dataGridHeader.ColumnIndex,
                ControlType = dataGridHeader.ControlType,
                IsSelected = dataGridHeader.IsSelected,
                Name = dataGridHeader.Name
            };
        }

        /// <summary>
        /// Maps a column name to the strings offered in its combo box. Matching is an exact,
        /// case-sensitive string switch, and an unknown name gives an empty list rather than null.
        /// </summary>
        public static List<string> PrepareComboBoxItems(string name)
        {
            switch (name)
            {
                case "Principal type":
                    // Four principal types are left out. This case uses ToString, so it yields
                    // enum member names, while every other case yields enum descriptions.
                    return EnumHelper.GetEnums<PrincipalType>().Where(s => s != PrincipalType.None && s != PrincipalType.SharingLink && s != PrincipalType.SharingLinkGuest && s != PrincipalType.SPGroup).Select(s => s.ToString()).ToList();
                case "SPItemType":
                    return EnumHelper.GetEnums<SPItemType>().Select(s => EnumHelper.GetEnumDescription(s)).ToList();
                // "AuditOperations" lists every AuditOperation value, while "AuditOperation" below
                // lists only those GetAuditOperations returns for Site_List.
                case "AuditOperations":
                    return EnumHelper.GetEnums<AuditOperation>().Select(s => EnumHelper.GetEnumDescription(s)).ToList();
                // "Content Shared with" and "SharingCapabilities" produce the same list.
                case "Content Shared with":
                    return EnumHelper.GetEnums<SharingCapabilities>().Select(s => EnumHelper.GetEnumDescription(s)).ToList();
                case "AuditReportType":
                    return EnumHelper.GetEnums<AuditReportType>().Select(s => EnumHelper.GetEnumDescription(s)).ToList();
                case "BaseType":
                    return EnumHelper.GetEnums<BaseType>().Select(s => EnumHelper.GetEnumDescription(s)).ToList();
                case "SKDraftVisibility":
                    return EnumHelper.GetEnums<SKDraftVisibilityType>().Select(s => EnumHelper.GetEnumDescription(s)).ToList();
                case "PageRenderType":
                    return EnumHelper.GetEnums<SKListPageRenderType>().Select(s => EnumHelper.GetEnumDescription(s)).ToList();
                case "SPOConditionalAccessPolicyType":
                    return EnumHelper.GetEnums<SPOConditionalAccessPolicyType>().Select(s => EnumHelper.GetEnumDescription(s)).ToList();
                case "AuditOperation":
                    return GetAuditOperations(ReportItemType.Site_List).Select(s => EnumHelper.GetEnumDescription(s)).ToList();
                case "SharingCapabilities":
                    return EnumHelper.GetEnums<SharingCapabilities>().Select(s => EnumHelper.GetEnumDescription(s)).ToList();
                default:
                    return new List<string>();
            }
        }

        /// <summary>
        /// Picks the operators a field type allows, mostly by removing values from the full
        /// FilterOperator list. Choice, MultiChoice and unmatched types drop the two null checks
        /// and BeginsWith and EndsWith. Number also drops Contains and NotContains. Computed drops
        /// those and LargerThanOrEqual as well.
        /// </summary>
        public static List<FilterOperator> PrepareFilterOperators(SGFieldType sgFieldType)
        {
            switch (sgFieldType)
            {
                case SGFieldType.Choice:
                case SGFieldType.MultiChoice:
                    return new List<FilterOperator>(EnumHelper.GetEnums<FilterOperator>().Where(s => s != FilterOperator.IsNotNull && s != FilterOperator.IsNull && s != FilterOperator.BeginsWith && s != FilterOperator.EndsWith));
                case SGFieldType.Computed:
                    return new List<FilterOperator>(EnumHelper.GetEnums<FilterOperator>().Where(s => s != FilterOperator.IsNotNull && s != FilterOperator.IsNull && s != FilterOperator.BeginsWith && s != FilterOperator.EndsWith && s != FilterOperator.Contains && s != FilterOperator.LargerThanOrEqual && s != FilterOperator.NotContains));
                case SGFieldType.Number:
                    return new List<FilterOperator>(EnumHelper.GetEnums<FilterOperator>().Where(s => s != FilterOperator.IsNotNull && s != FilterOperator.IsNull && s != FilterOperator.BeginsWith && s != FilterOperator.EndsWith && s != FilterOperator.Contains && s != FilterOperator.NotContains));
                case SGFieldType.Lookup:
                case SGFieldType.User:
                    // Lookup, User and Boolean use fixed lists instead of filtering, so operators
                    // added to the enum later never reach them. For example, Boolean offers only
                    // Equal and NotEqual.
                    return new List<FilterOperator> { FilterOperator.Equal, FilterOperator.NotEqual, FilterOperator.Contains };
                case SGFieldType.Boolean:
                    return new List<FilterOperator> { FilterOperator.Equal, FilterOperator.NotEqual };
                default:
                    return new List<FilterOperator>(EnumHelper.GetEnums<FilterOperator>().Where(s => s != FilterOperator.IsNotNull && s != FilterOperator.IsNull && s != FilterOperator.BeginsWith && s != FilterOperator.EndsWith));
            }
        }
        /// <summary>
        /// Builds the columns for an item type and report type. An Activity report ignores
        /// itemType, and an item type with no case below leaves the list empty. The result is
        /// sorted by Name and, unless skipSelectAll is set, comes after the default entries.
        /// </summary>
        public static IEnumerable<DataGridHeader> GetFilterColumns(SPItemType itemType, ReportType reportType, bool skipSelectAll = false)
        {
            List<DataGridHeader> headers = new List<DataGridHeader>();
            if(reportType==ReportType.Activity)
                headers = GetActivityReportDefaultColumns();
            else
            {
                switch (itemType)
                {
                    case SPItemType.Site:
                        headers = GetSiteColumns();
                        break;
                    case SPItemType.Web:
                        headers = GetWebColumns();
                        break;
                    case SPItemType.Library:
                    case SPItemType.List:
                        headers = GetListLibraryDefaultColumns();
                        break;
                    case SPItemType.User:
                        headers = GetUserColumns();
                        break;
                    case SPItemType.Group:
                        headers = GetGroupColumns();
                        break;
                    case SPItemType.ContentType:
                        headers = GetContentTypeColumns();
                        break;
                    case SPItemType.SiteColumn:
                        headers = GetSiteColumnColumns();
                        break;
                    case SPItemType.Permission:
                        headers = GetPermissionColumns();
                        break;
                }
            }

            // This runs on the list in the order its Get...Columns method built it, before the
            // alphabetical sort below.
            AssignColumnOrderBasedOnPosition(headers);
            // OrderBy is deferred, so when skipSelectAll is true the caller gets a query that
            // sorts the same header objects again on each enumeration.
            var dgh = headers.OrderBy(c => c.Name);

            if (skipSelectAll)
                return dgh;
            else
            {
                // The default entries stay in front and the sorted headers are appended after
                // them, so the default entries are never sorted in with the headers.
                List<DataGridHeader> defaultValues = FillAndGetDefaultValues();
                defaultValues.AddRange(dgh);
                return defaultValues;
            }
        }
    }
}
