/*
 * Holds the view model for one audit-report grid. It fetches audit records through a data provider
 * using AuditFilter and SMResources, keeps the unsearched result in _rawAuditReportViews, and
 * shows it through Items, a grouped and sorted collection view. GenerateControlsAsync picks the
 * load path by ReportItemType. The view-all path first turns ViewFilterText and ActivityText into
 * ViewFilter entries on AuditFilter, then fetches, then lets SetItemsGroupBy choose grouping and
 * sorting for the report type. Search filters the raw list in memory, and closing the search or
 * refreshing brings the raw list back. Export fetches fresh data and writes the raw list to Excel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Helper;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.WPF.App.Governance.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// Sits on GridControlBase, which supplies AuditFilter, SPDataProvider, GraphContext, Items,
    /// the column helpers and the busy and filter flags used here. The first two constructors set
    /// the view-all flag and the two filter texts that PrepareViewFilters later reads. The third
    /// passes only configuration to the base, so IsViewAll and IsExpandAll keep their defaults of
    /// false.
    /// </summary>
    public class AuditReportGridControlViewModel : GridControlBase
    {
        /// <summary>
        /// The last fetched list, before any search is applied. It is null until a fetch returns a
        /// value. If a fetch throws, it keeps its previous content. Search results are built from
        /// it, CloseSearch restores Items from it, and ExportReportToExcel writes it.
        /// </summary>
        private List<AuditReportView> _rawAuditReportViews;

        /// <summary>
        /// With the default isViewAll of false, PreapreAllUsersAsync skips its whole body, so
        /// non-widget report types load nothing. The filter texts are kept until PrepareViewFilters
        /// turns them into filters.
        /// </summary>
        public AuditReportGridControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, bool isViewAll = false, string viewFilterText = "", string activityName = "")
            : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
            ViewFilterText = viewFilterText;
            ActivityText = activityName;
            IsExpandAll = true;
        }

        /// <summary>
        /// Always sets view-all mode and passes graphContext to the base. GenerateControlsAsync and
        /// the CustomWidgetReport filter and grouping cases read GraphContext from there.
        /// </summary>
        public AuditReportGridControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, GraphContext graphContext, string viewFilterText, string activityName)
            : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection, graphContext)
        {
            IsViewAll = true;
            ViewFilterText = viewFilterText;
            ActivityText = activityName;
            IsExpandAll = true;
        }

        public AuditReportGridControlViewModel(GovernanceConfigPackage goverananceConfig, ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection)
            : base(goverananceConfig, reportItemType, reportsModule, smResources, connection)
        {
        }

        private bool isExpandAll;
        /// <summary>
        /// Raises a change notification on every set, even when the value does not change.
        /// </summary>
        public bool IsExpandAll
        {
            get => isExpandAll;
            set
            {
                isExpandAll = value;
                NotifyOfPropertyChange(() => IsExpandAll);
            }
        }

        /// <summary>
        /// The method is async void, so callers cannot await it. It flips IsExpandAll. Expanding
        /// keeps IsBusy set for a fixed 5000 ms delay, while collapsing clears it at once. The
        /// delay does not depend on when the grid finishes.
        /// </summary>
        public async void OnExpandedClick()
        {
            IsBusy = true;
            IsExpandAll = !IsExpandAll;
            if (IsExpandAll)
            {
                await Task.Delay(5000);
            }

            IsBusy = false;
        }

        /// <summary>
        /// BasicLevel and CustomWidgetReport take the widget path, with the title taken from
        /// GraphContext. Every other type goes through PreapreAllUsersAsync, which loads only in
        /// view-all mode.
        /// </summary>
        public override async Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                case ReportItemType.BasicLevel:
                case ReportItemType.CustomWidgetReport:
                    Title = GraphContext.Name;
                    await CustomWidgetReport();
                    break;
                default:
                    await PreapreAllUsersAsync();
                    break;
            }
        }

        /// <summary>
        /// Column and filter setup runs before the fetch, and the fetched list is handed to
        /// InitCustomWidgetItems with false. Any exception is logged and swallowed, so the caller
        /// sees a normal completion. IsBusy is cleared in finally on both paths.
        /// </summary>
        private async Task CustomWidgetReport()
        {
            try
            {
                IsBusy = true;
                InitCustomWidgetColumnsAndFilters();

                // Uses the base class's shared SPDataProvider. The export path creates and
                // disposes its own provider instead.
                _rawAuditReportViews = await SPDataProvider.GetAuditReports(SMResources, AuditFilter);
                InitCustomWidgetItems(_rawAuditReportViews, false);
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Replaces AuditFilter with the given filter, prepares columns with false (the view-all
        /// path passes true), and then fetches. This overwrites _rawAuditReportViews but does not
        /// rebuild Items. A later CloseSearch would therefore show the export's data. Errors are
        /// logged, not rethrown.
        /// </summary>
        public override async Task StartExportingGraphData(AuditFilter auditFilter, string title = null)
        {
            try
            {
                GoverananceConfig.Logger.LogInfoMessage($"[StartExportingGraphData]:Started");
                IsBusy = true;
                AuditFilter = auditFilter;
                PrepareDatagridColumns(false);
                // The provider is disposed once the fetch completes, before ExportReport runs. The
                // export then works only from _rawAuditReportViews.
                using (ISPDataProvider dataProvider = GoverananceConfig.GetInstance<ISPDataProvider>())
                {
                    _rawAuditReportViews = await dataProvider.GetAuditReports(SMResources, AuditFilter);
                }

                await ExportReport(title);
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Item details are fetched before the dialog is shown, so the dialog opens already filled.
        /// If the fetch throws, the error is logged and no dialog appears. IsBusy stays set until
        /// ShowModalPopup's task completes.
        /// </summary>
        public async void OpenActivityItemInfo(AuditReportView auditReportView)
        {
            try
            {
                IsBusy = true;
                ActivityDataInfoDialogViewModel activityItemInfoDialog = new ActivityDataInfoDialogViewModel(GoverananceConfig, ViewModelId);
                await activityItemInfoDialog.FetchItemDetails(auditReportView);

                IMetroDialogManager dilaogManger = GoverananceConfig.GetInstance<IMetroDialogManager>();
                await dilaogManger.ShowModalPopup(activityItemInfoDialog, this);
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// When IsViewAll is false, this only sets and clears IsBusy. Otherwise the order matters:
        /// the filter date, columns, selected names and view filters all go onto AuditFilter before
        /// GetAuditReports reads it. Exceptions are logged, and IsBusy is cleared in finally.
        /// </summary>
        public async Task PreapreAllUsersAsync()
        {
            try
            {
                IsBusy = true;
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    FillAuditFilterDate();
                    PrepareDatagridColumns(true);
                    // The constructor copies the names into a new list, so later changes to the
                    // source sequence are not seen through SelectedColumnNames.
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    // Must run before the fetch, because it appends to AuditFilter.ViewFilters,
                    // which the query uses.
                    PrepareViewFilters();

                    // The flag is only ever set to true here. Nothing in this method sets it back
                    // to false.
                    if (ReportItemType == ReportItemType.DataSharingByExternalUsers) AuditFilter.OnlyExternalUser = true;
                    // The enum name itself becomes the grouping key. For example,
                    // PageAndFileActivities gives the string "PageAndFileActivities".
                    AuditFilter.GroupByName = ReportItemType.ToString();
                    _rawAuditReportViews = await SPDataProvider.GetAuditReports(SMResources, AuditFilter);
                    if (_rawAuditReportViews != null)
                    {
                        List<AuditReportView> searchAppliedReports = null;
                        // Reapplies a search that is still active. RefreshReport clears SearchText
                        // first, so a refresh loads unfiltered data. Items may show only the
                        // matches, while TotalCount and HasItems below use the raw list. For
                        // example, 120 fetched rows with 5 matches give 5 visible rows, a
                        // TotalCount of "120", and HasItems true.
                        if (!string.IsNullOrEmpty(SearchText))
                            searchAppliedReports = await SearchAuditData(_rawAuditReportViews);

                        Items = CollectionViewSource.GetDefaultView(searchAppliedReports ?? _rawAuditReportViews);
                        SetItemsGroupBy();
                    }

                    // Always formatted with en-US group separators, whatever the user's culture,
                    // so 12345 becomes "12,345". A null list gives "0".
                    TotalCount = _rawAuditReportViews == null ? "0" : _rawAuditReportViews.Count.ToString("N0", new System.Globalization.CultureInfo("en-US"));

                    // On a null list the lifted comparison null > 0 is false, so HasItems is false
                    // for both null and empty lists.
                    HasItems = _rawAuditReportViews?.Count > 0;
                    if (ReportItemType == ReportItemType.CustomWidgetReport) Title = GraphContext.Name;
                }
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Does nothing unless at least one filter text is non-empty. Each case maps the texts for
        /// its report type to filters. Types not listed add no filter. In that case the texts are
        /// not cleared, because clearing happens only inside the loop at the end.
        /// </summary>
        private void PrepareViewFilters()
        {
            if (!string.IsNullOrEmpty(ViewFilterText) || !string.IsNullOrEmpty(ActivityText))
            {
                List<ViewFilter> lstViewFilters = new List<ViewFilter>();
                switch (ReportItemType)
                {
                    case ReportItemType.ExternalUsers_ByFolder:
                        lstViewFilters.Add(CreateActivityDateFilter(ViewFilterText));
                        // Exact text match. "Anyone with the link" picks the anonymous list and
                        // "People in company with the link" picks the company list. Any other
                        // text, including empty, picks the specific-people list.
                        lstViewFilters.Add(CreateActivityFilter((ActivityText == "Anyone with the link") ? OperationConstant.ListOfAnonymousSharingLinks : ((ActivityText == "People in company with the link") ? OperationConstant.ListOfCompanySharingLinks : OperationConstant.ListOfSpecificSharingLinks)));
                        break;
                    case ReportItemType.ToptenFilesSharedByExternalUsers:
                    case ReportItemType.ToptenFilesSharedByInternalUsers:
                    case ReportItemType.TotalExternalSharingByFilesPie:
                        lstViewFilters.Add(CreateActivityDateFilter(ViewFilterText));
                        break;
                    case ReportItemType.ShareByInheritanceBreakActivities:
                        // Only the exact text "Permission activities" selects SecurityOperations.
                        // Anything else, including empty, selects InheritanceOperations.
                        lstViewFilters.Add(CreateActivityFilter((ActivityText == "Permission activities") ? OperationConstant.SecurityOperations : OperationConstant.InheritanceOperations));
                        lstViewFilters.Add(CreateActivityDateFilter(ViewFilterText));
                        break;
                    case ReportItemType.PageAndFileActivities:
                        // Built as a new list so the RemoveAll calls below do not change
                        // OperationConstant.PageAndFileActivities itself.
                        List<AuditOperation> lstOperations = new List<AuditOperation>();
                        lstOperations.AddRange(OperationConstant.PageAndFileActivities);
                        lstOperations.RemoveAll(m => OperationConstant.AuthorOperations.Contains(m));
                        lstOperations.RemoveAll(m => OperationConstant.EditorOperations.Contains(m));
                        lstOperations.RemoveAll(m => OperationConstant.VisitorOperations.Contains(m));
                        // "Creations", "Modifications" and "Views" pick the author, editor and
                        // visitor sets. Any other text picks the page and file operations left
                        // after removing those three sets.
                        lstViewFilters.Add(CreateActivityFilter((ViewFilterText == "Creations") ? OperationConstant.AuthorOperations: (ViewFilterText == "Modifications") ? OperationConstant.EditorOperations: (ViewFilterText == "Views")?OperationConstant.VisitorOperations : lstOperations));
                        break;
                    case ReportItemType.ExternalUsers_ByWeb:
                        lstViewFilters.Add(CreateCustomValueFilter("Web Title", ViewFilterText));
                        break;
                    case ReportItemType.TopTenListsWithExternalAccess_Bar:
                    case ReportItemType.TopTenListsWithExternalAccess_Pie:
                        lstViewFilters.Add(CreateCustomValueFilter("Site Name", ViewFilterText));
                        break;
                    case ReportItemType.ExternalUsers_BySite:
                        lstViewFilters.Add(CreateCustomValueFilter("Site Name", ViewFilterText));
                        lstViewFilters.Add(CreateBooleanFilter("Is External User", true));
                        break;
                    case ReportItemType.ToptenFilesWithUniquePermission:
                    case ReportItemType.LargestFileListWithUniquePermission:
                    case ReportItemType.UniquePermissionsFilesOrFoldersOrListItems:
                        // The same text is matched against the list title for list resources and
                        // against the site name otherwise.
                        lstViewFilters.Add(CreateCustomValueFilter(IsListResources ? "List Title" : "Site Name", ViewFilterText));
                        break;
                    case ReportItemType.TotalItemsSharedByListsPie:
                    case ReportItemType.Bar_ItemSharedDetailsForListLibrary:
                    case ReportItemType.WithUniquePermissionsFilesOrFoldersOrListItems_Line:
                        lstViewFilters.Add(CreateCustomValueFilter("List Title", ViewFilterText));
                        break;
                    case ReportItemType.FileActivityByUsers:
                    case ReportItemType.ExternalUserAccess_Folder:
                    case ReportItemType.Line_FileByInternalExternal:
                        lstViewFilters.Add(CreateActivityDateFilter(ViewFilterText));
                        // The filter value is true unless ActivityText is exactly "Internal
                        // activities". Empty text therefore filters for external users.
                        lstViewFilters.Add(CreateBooleanFilter("Is External User", ActivityText != "Internal activities"));
                        break;
                    case ReportItemType.ExtensionSize:
                        lstViewFilters.Add(CreateCustomValueFilter("Source File Extension", ViewFilterText));
                        break;
                    case ReportItemType.DataSharedToListExternalUsers:
                        lstViewFilters.Add(CreateActivityDateFilter(ViewFilterText));
                        // "Granted permission activities" and "Modified permission activities" map
                        // to their own sets. Any other text falls through to
                        // RemovePermissionOperations.
                        lstViewFilters.Add(CreateActivityFilter((ActivityText == "Granted permission activities") ? OperationConstant.GrantPermissionOperations : (ActivityText == "Modified permission activities") ? OperationConstant.ModifiedPermissionOperations : OperationConstant.RemovePermissionOperations));
                        break;
                    case ReportItemType.SiteCreationAndDeletion:
                        List<AuditOperation> categoryOperations = new List<AuditOperation>();
                        // The named categories reuse the OperationConstant lists directly. Those
                        // lists are only read afterwards.
                        if (ViewFilterText == "Site administration activities") categoryOperations = OperationConstant.SiteAdministrationActivities;
                        else if (ViewFilterText == "File & Page activities") categoryOperations = OperationConstant.PageAndFileActivities;
                        else if (ViewFilterText == "Sharing link activities") categoryOperations = OperationConstant.ListOfSharingLinkActivities;
                        else if (ViewFilterText == "Security activities") categoryOperations = OperationConstant.SecurityOperations;
                        else if (ViewFilterText == "List/Library activities") categoryOperations = OperationConstant.ListOperations;
                        else if (ViewFilterText == "Folder activities") categoryOperations = OperationConstant.FolderOperations;
                        else
                        {
                            // For unrecognised text, the filter is the complement: every
                            // AuditOperation value minus the six named categories. It is built as
                            // a fresh list so the removals leave the constants untouched.
                            categoryOperations = Enum.GetValues(typeof(AuditOperation)).Cast<AuditOperation>().ToList();
                            categoryOperations.RemoveAll(o => OperationConstant.SiteAdministrationActivities.Contains(o));
                            categoryOperations.RemoveAll(o => OperationConstant.PageAndFileActivities.Contains(o));
                            categoryOperations.RemoveAll(o => OperationConstant.ListOfSharingLinkActivities.Contains(o));
                            categoryOperations.RemoveAll(o => OperationConstant.SecurityOperations.Contains(o));
                            categoryOperations.RemoveAll(o => OperationConstant.ListOperations.Contains(o));
                            categoryOperations.RemoveAll(o => OperationConstant.FolderOperations.Contains(o));
                        }

                        lstViewFilters.Add(CreateActivityFilter(categoryOperations));
                        break;
                    case ReportItemType.ShareByGroupOrPermissionLevel:
                    case ReportItemType.Trend_DailyPermissionChanges:
                    case ReportItemType.Donut_DailyPermissionChanges:
                    case ReportItemType.Bar_DailyPermissionChanges:
                        // These types reuse the operations already present on AuditFilter rather
                        // than deriving them from the filter texts.
                        lstViewFilters.Add(CreateActivityFilter(AuditFilter.AuditOperations));
                        break;
                    case ReportItemType.UsersLoggedInToTenant:
                        lstViewFilters.Add(CreateCustomValueFilter("User Name", ViewFilterText));
                        lstViewFilters.Add(CreateActivityFilter(AuditFilter.AuditOperations));
                        break;
                    case ReportItemType.ActivityOnItems:
                        lstViewFilters.Add(CreateActivityOnFilter(ViewFilterText));
                        lstViewFilters.Add(CreateActivityFilter(AuditFilter.AuditOperations));
                        break;
                    case ReportItemType.CustomWidgetReport:
                        // The first filter matches ViewFilterText on the graph's X field. A legend
                        // filter on ActivityText is added only when a legend is set and is not
                        // "--NA--".
                        lstViewFilters.Add(CreateFilter(ViewFilterText, GraphContext.XName));
                        if (!string.IsNullOrEmpty(GraphContext.SelectedLegend) && GraphContext.SelectedLegend != "--NA--")
                            lstViewFilters.Add(CreateFilter(ActivityText, GraphContext.SelectedLegend));
                        break;
                }

                // Each filter goes to two places: AuditFilter.ViewFilters for the query, and
                // ViewFilters, through PrepareGovernanceViewFilter, for display. Clearing both
                // texts means a later refresh or date change finds them empty, so it skips this
                // method instead of appending the same filters again.
                foreach (ViewFilter viewFilter in lstViewFilters)
                {
                    ViewFilterText = ActivityText = string.Empty;
                    AuditFilter.ViewFilters.Add(viewFilter);
                    ViewFilters.Add(PrepareGovernanceViewFilter(viewFilter));
                    IsFilterApplied = ViewFilters.Count > 0;
                }
            }
        }

        /// <summary>
        /// Clears only the group descriptions, then adds groups, and for some types sorts, for the
        /// current report type. Callers must have assigned a non-null Items first.
        /// </summary>
        private void SetItemsGroupBy()
        {
            Items.GroupDescriptions.Clear();
            switch (ReportItemType)
            {
                case ReportItemType.TotalExternalSharingByFilesPie:
                    // A property path ending in .Date groups by calendar day. Rows at 10:15 and
                    // 17:40 on the same local day fall into one group, which is then split by
                    // Operation.
                    Items.GroupDescriptions.Add(new PropertyGroupDescription($"{nameof(AuditReportView.CreationTimeLocal)}.{nameof(DateTime.Date)}"));
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.Operation)));
                    break;
                case ReportItemType.PageAndFileActivities:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.GroupByValue)));
                    break;
                case ReportItemType.ExternalUsers_ByWeb:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.WebTitle)));
                    break;
                case ReportItemType.TopTenListsWithExternalAccess_Pie:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.SiteTitle)));
                    break;
                case ReportItemType.ExternalUsers_BySite:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.SiteTitle)));
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.GroupByValue)));
                    break;
                case ReportItemType.TopTenListsWithExternalAccess_Bar:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.SiteTitle)));
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.UserName)));
                    // Groups by site, then by user within each site. Sites are ordered ascending.
                    Items.SortDescriptions.Add(new SortDescription(nameof(AuditReportView.SiteTitle), ListSortDirection.Ascending));
                    break;
                case ReportItemType.ToptenFilesWithUniquePermission:
                case ReportItemType.LargestFileListWithUniquePermission:
                case ReportItemType.UniquePermissionsFilesOrFoldersOrListItems:
                    // Groups by list title when the resources are lists, otherwise by site title,
                    // matching the filter column chosen for these types in PrepareViewFilters.
                    if (IsListResources)
                    {
                        Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.ListTitle)));
                        Items.SortDescriptions.Add(new SortDescription(nameof(AuditReportView.ListTitle), ListSortDirection.Ascending));
                    }
                    else
                    {
                        Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.SiteTitle)));
                        Items.SortDescriptions.Add(new SortDescription(nameof(AuditReportView.SiteTitle), ListSortDirection.Ascending));
                    }
                    break;
                case ReportItemType.Bar_ItemSharedDetailsForListLibrary:
                case ReportItemType.WithUniquePermissionsFilesOrFoldersOrListItems_Line:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.ListTitle)));
                    Items.SortDescriptions.Add(new SortDescription(nameof(AuditReportView.ListTitle), ListSortDirection.Ascending));
                    break;
                case ReportItemType.FileActivityByUsers:
                case ReportItemType.ExternalUserAccess_Folder:
                case ReportItemType.Line_FileByInternalExternal:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription($"{nameof(AuditReportView.CreationTimeLocal)}.{nameof(DateTime.Date)}"));
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.ExternalOrInternalUser)));
                    // A descending sort on the day puts the newest day's group first.
                    Items.SortDescriptions.Add(new SortDescription($"{nameof(AuditReportView.CreationTimeLocal)}.{nameof(DateTime.Date)}", ListSortDirection.Descending));
                    break;
                case ReportItemType.ToptenFilesSharedByExternalUsers:
                case ReportItemType.ToptenFilesSharedByInternalUsers:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription($"{nameof(AuditReportView.CreationTimeLocal)}.{nameof(DateTime.Date)}"));
                    Items.SortDescriptions.Add(new SortDescription($"{nameof(AuditReportView.CreationTimeLocal)}.{nameof(DateTime.Date)}", ListSortDirection.Descending));
                    break;
                case ReportItemType.ExternalUsers_ByFolder:
                case ReportItemType.ShareByInheritanceBreakActivities:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription($"{nameof(AuditReportView.CreationTimeLocal)}.{nameof(DateTime.Date)}"));
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.GroupByValue)));
                    Items.SortDescriptions.Add(new SortDescription($"{nameof(AuditReportView.CreationTimeLocal)}.{nameof(DateTime.Date)}", ListSortDirection.Descending));
                    break;
                case ReportItemType.DataSharedToListExternalUsers:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription($"{nameof(AuditReportView.CreationTimeLocal)}.{nameof(DateTime.Date)}"));
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.GroupByValue)));
                    break;
                case ReportItemType.SiteCreationAndDeletion:
                case ReportItemType.UsersLoggedInToTenant:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.GroupByValue)));
                    break;
                case ReportItemType.ActivityOnItems:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.SPItemType)));
                    break;
                case ReportItemType.ShareByGroupOrPermissionLevel:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.UserName)));
                    break;
                case ReportItemType.Trend_DailyPermissionChanges:
                    // nameof yields only the member name "Department", and that name is resolved
                    // as a property path on each row.
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ViewFilterNames.Department)));
                    Items.SortDescriptions.Add(new SortDescription($"{nameof(AuditReportView.CreationTime)}.{nameof(DateTime.Date)}", ListSortDirection.Ascending));
                    break;
                case ReportItemType.Donut_DailyPermissionChanges:
                case ReportItemType.Bar_DailyPermissionChanges:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.UserName)));
                    Items.SortDescriptions.Add(new SortDescription(nameof(AuditReportView.UserName), ListSortDirection.Ascending));
                    break;
                case ReportItemType.ExtensionSize:
                    // This type also hides the date filter control, besides grouping by file
                    // extension.
                    DateFilterVisibility = Visibility.Collapsed;
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.SourceFileExtension)));
                    Items.SortDescriptions.Add(new SortDescription($"{nameof(AuditReportView.CreationTime)}.{nameof(DateTime.Date)}", ListSortDirection.Descending));
                    break;
                case ReportItemType.CustomWidgetReport:
                    // The X field's display name is mapped to a property name by its description.
                    // "Activity Date" is overridden to CreationTimeLocal.Date so that rows group
                    // per day.
                    string primaryField = SGHelper.GetPropertyByDescription<AuditReportView>(GraphContext.XName);
                    if (GraphContext.XName == "Activity Date")
                    {  
                        primaryField = $"{(nameof(AuditReportView.CreationTimeLocal))}.{(nameof(DateTime.Date))}";
                    }
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(primaryField));

                    if (!string.IsNullOrEmpty(GraphContext.SelectedLegend) && GraphContext.SelectedLegend != "--NA--")
                    {
                        string legend = SGHelper.GetPropertyByDescription<AuditReportView>(GraphContext.SelectedLegend);
                        // "Internal vs External" is mapped explicitly to ExternalOrInternalUser. A
                        // second group level is added only when some property name was resolved.
                        if (GraphContext.SelectedLegend == "Internal vs External")
                        {
                            legend = nameof(AuditReportView.ExternalOrInternalUser);
                        }

                        if (!string.IsNullOrEmpty(legend))
                            Items.GroupDescriptions.Add(new PropertyGroupDescription(legend));
                    }

                    Items.SortDescriptions.Add(new SortDescription($"{nameof(AuditReportView.CreationTime)}.{nameof(DateTime.Date)}", ListSortDirection.Descending));
                    break;
                default:
                    // Report types without their own case group and sort by user name.
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AuditReportView.UserName)));
                    Items.SortDescriptions.Add(new SortDescription(nameof(AuditReportView.UserName), ListSortDirection.Ascending));
                    break;
            }
        }

        /// <summary>
        /// Restores the page index saved in _tempPageIndex and shows busy for a fixed 600 ms. It
        /// then rebuilds Items and grouping from the raw list. When the raw list is null, Items
        /// keeps the search results. TotalCount is not recomputed here.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            
            await Task.Delay(600);
            if (_rawAuditReportViews != null)
            {
                Items = null;
                Items = CollectionViewSource.GetDefaultView(_rawAuditReportViews);
                SetItemsGroupBy();
                HasItems = _rawAuditReportViews.Count > 0;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Only active in view-all mode, and only when Enter is pressed with non-blank text. Each
        /// search starts again from the raw list, so successive searches do not narrow each other.
        /// If the raw list is null, Where throws ArgumentNullException, which is caught and logged.
        /// IsBusy is cleared in finally although it is not set here.
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            if (IsViewAll == false)
                return;
            try
            {
                if (e.Key == Key.Return && !string.IsNullOrWhiteSpace(SearchText))
                {
                    var auditReportViews = await SearchAuditData(_rawAuditReportViews);
                    Items = CollectionViewSource.GetDefaultView(auditReportViews);
                    HasItems = auditReportViews.Count > 0;
                    SetItemsGroupBy();
                }
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Filters on a thread-pool thread. A row is kept if any visible column, as reported by
        /// IsColumAvailable, contains SearchText, ignoring case. Fields of hidden columns never
        /// match. For example, with the Source File Extension column shown, "DOC" matches "docx";
        /// with it hidden, that field is ignored. Activity Date compares against CreationTime's
        /// default current-culture string. Enums compare by their description text, and Event Data
        /// by its InnerXml. Callers pass non-empty text, since a null SearchText would throw inside
        /// Contains.
        /// </summary>
        protected async Task<List<AuditReportView>> SearchAuditData(List<AuditReportView> auditReportViews)
        {
            return await Task.Run(() => new List<AuditReportView>(auditReportViews.Where(audit =>
                (IsColumAvailable("Id") && audit.Id.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Activity Date") && audit.CreationTime.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("User Name") && !string.IsNullOrEmpty(audit.UserName) && audit.UserName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||

                (IsColumAvailable("Activity On") && audit.SPItemType.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Source Relative Url") && !string.IsNullOrEmpty(audit.SourceRelativeUrl) && audit.SourceRelativeUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||

                (IsColumAvailable("Site Name") && !string.IsNullOrEmpty(audit.SiteTitle) && audit.SiteTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Web Title") && !string.IsNullOrEmpty(audit.WebTitle) && audit.WebTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("List Title") && !string.IsNullOrEmpty(audit.ListTitle) && audit.ListTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("List Url") && !string.IsNullOrEmpty(audit.ListUrl) && audit.ListUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("List Item Title") && !string.IsNullOrEmpty(audit.ListItemTitle) && audit.ListItemTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||

                (IsColumAvailable("Activity Path") && !string.IsNullOrEmpty(audit.ObjectId) && audit.ObjectId.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Activity") && audit.Operation.GetEnumDescription().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||

                (IsColumAvailable("Site Url") && !string.IsNullOrEmpty(audit.SiteUrl) && audit.SiteUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Site Collection Url") && !string.IsNullOrEmpty(audit.SiteCollectionUrl) && audit.SiteCollectionUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Site") && !string.IsNullOrEmpty(audit.Site) && audit.Site.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Details") && !string.IsNullOrEmpty(audit.Details) && audit.Details.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("IP Address") && !string.IsNullOrEmpty(audit.IPAddress) && audit.IPAddress.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Is External User") && BooleanToYesNoText(audit.IsExternalUser).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Record type") && audit.RecordType.GetEnumDescription().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("User agent") && !string.IsNullOrEmpty(audit.UserAgent) && audit.UserAgent.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Web Id") && !string.IsNullOrEmpty(audit.WebId) && audit.WebId.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("User Id") && !string.IsNullOrEmpty(audit.UserId) && audit.UserId.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("User Email") && !string.IsNullOrEmpty(audit.UserEmail) && audit.UserEmail.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Source File Name") && !string.IsNullOrEmpty(audit.SourceFileName) && audit.SourceFileName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Source File Extension") && !string.IsNullOrEmpty(audit.SourceFileExtension) && audit.SourceFileExtension.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Target User/Group Type") && !string.IsNullOrEmpty(audit.TargetUserOrGroupType) && audit.TargetUserOrGroupType.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Target User/Group Name") && !string.IsNullOrEmpty(audit.TargetUserOrGroupName) && audit.TargetUserOrGroupName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Modified Properties") && !string.IsNullOrEmpty(audit.ModifiedProperties) && audit.ModifiedProperties.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Event Data") && !string.IsNullOrEmpty(audit.EventData?.InnerXml) && audit.EventData.InnerXml.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Version") && audit.Version.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Destination File Name") && !string.IsNullOrEmpty(audit.DestinationFileName) && audit.DestinationFileName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Destination Relative Url") && !string.IsNullOrEmpty(audit.DestinationRelativeUrl) && audit.DestinationRelativeUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Destination File Extension") && !string.IsNullOrEmpty(audit.DestinationFileExtension) && audit.DestinationFileExtension.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (IsColumAvailable("Unique Sharing Id") && !string.IsNullOrEmpty(audit.UniqueSharingId) && audit.UniqueSharingId.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))).ToList()));
        }

        /// <summary>
        /// Clears any active search first, so the reload is not filtered again by
        /// PreapreAllUsersAsync. It then reloads by report type.
        /// </summary>
        public override async void RefreshReport()
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                IsSearchEnabled = false;
                SearchText = null;
            }

            await GenerateControlsAsync();
        }

        /// <summary>
        /// Reloads on a date change only when IsLoadedManually is false. Otherwise the new dates
        /// take effect on the next load.
        /// </summary>
        public async void DateFilterChanged()
        {
            if (!IsLoadedManually)
                await GenerateControlsAsync();
        }

        /// <summary>
        /// Exports the full fetched set, not the search-filtered Items. Failures are logged and not
        /// rethrown, so the caller cannot tell whether the file was written.
        /// </summary>
        /// <summary>The view's "View all": the host opens the whole report in its detail grid, as the other grids' View all does.</summary>
        public void ViewAll()
        {
            PublishViewAllMessage(ChartControlType.AllItem);
        }

        /// <summary>
        /// The Excel file is written on a thread-pool thread. The await sits inside the using
        /// block, so the generator is disposed only after the write completes. The path comes from
        /// GetExcelPath(fileName).
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (ExcelGenerator excelGenerator = new ExcelGenerator())
                {
                    await Task.Run(() => excelGenerator.CreateExcelDocumentWithAttributes(_rawAuditReportViews, GetExcelPath(fileName)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
        }
    }
}
