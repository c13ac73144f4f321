/*
 * Shows SharePoint role assignments as a report widget grid, fetched through the user analytics
 * service for the base class's resources and audit filter. CustomWidgetReport does the loading,
 * either in the background from GenrateChartControl or awaited from GenerateControlsAsync, and
 * caches the full list in _spRoleAssignments. Search binds a filtered copy, while CloseSearch and
 * Excel export read the full cache. Export first refetches with its own audit filter, which also
 * replaces the cache.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    public class SPRoleAssignmentGridChartControlViewModel : GridControlBase
    {
        /// <summary>
        /// Full result of the last successful load, and null until one completes. It is never
        /// replaced by search results, so closing a search can rebind it.
        /// </summary>
        private List<SPRoleAssignment> _spRoleAssignments;

        /// <summary>
        /// This is the embedded form. isViewAll chooses how RefreshReport reloads and whether
        /// SearchData acts.
        /// </summary>
        public SPRoleAssignmentGridChartControlViewModel(Guid parentId, GovernanceConfigPackage governanceConfig, IEventAggregator eventAggregator,
           ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, bool isViewAll = false)
           : base(parentId, governanceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// This is the full-view form. It always sets view-all mode and supplies the GraphContext
        /// whose name GenerateControlsAsync uses as the title.
        /// </summary>
        public SPRoleAssignmentGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator,
            ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, GraphContext graphContext, string filterText, string activityName)
            : base(parentId, goverananceConfig, eventAggregator,
                 reportItemType, reportsModule, smResources, connection)
        {
            GraphContext = graphContext;
            ViewFilterText = filterText;
            ActivityText = activityName;
            IsViewAll = true;
        }

        /// <summary>
        /// Only CustomWidget triggers a load, run as an unawaited background task. Other types do
        /// nothing.
        /// </summary>
        public void GenrateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.CustomWidget:
                    Task.Run(CustomWidgetReport);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Both BasicLevel and CustomWidget set the title from GraphContext and await the load;
        /// other types are left as they are.
        /// </summary>
        public override async Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                case ReportItemType.BasicLevel:
                case ReportItemType.CustomWidget:
                    Title = GraphContext.Name;
                    await CustomWidgetReport();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The given audit filter is stored on the base before fetching, so it also applies to
        /// later loads. Errors from the fetch or from ExportReport are logged only, and IsBusy is
        /// reset in every case.
        /// </summary>
        public override async Task StartExportingGraphData(AuditFilter auditFilter, string title = null)
        {
            try
            {
                GoverananceConfig.Logger.LogInfoMessage(@"[StartExportingGraphData]:Started");
                IsBusy = true;
                AuditFilter = auditFilter;
                using (IUserAnalytics userAnalytics = GoverananceConfig.GetInstance<IUserAnalytics>())
                {
                    _spRoleAssignments = await userAnalytics.GetRoleAssignments(SMResources, AuditFilter);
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
        /// Columns and filters are initialised before fetching, and the rows are bound before the
        /// same list is cached. On failure the old cache remains, and the error is logged.
        /// </summary>
        private async Task CustomWidgetReport()
        {
            using (IUserAnalytics userAnalytics = GoverananceConfig.GetInstance<IUserAnalytics>())
            {
                try
                {
                    IsBusy = true;
                    InitCustomWidgetColumnsAndFilters();
                    var items = await userAnalytics.GetRoleAssignments(SMResources, AuditFilter);
                    InitCustomWidgetItems(items);
                    _spRoleAssignments = items;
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
        }

        /// <summary>
        /// Clears the search, restores the page index saved in _tempPageIndex, waits 600 ms and
        /// rebinds the full cached list.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);
            Items = CollectionViewSource.GetDefaultView(_spRoleAssignments);
            // Grouping by SharingCapability applies only to SPWebSharingCapabilityDetailTrend.
            switch (ReportItemType)
            {
                case ReportItemType.SPWebSharingCapabilityDetailTrend:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SharingCapability"));
                    break;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Searches only in view-all mode when Return is pressed with non-blank text. IsBusy is set
        /// before that check, and finally clears it even when no search runs.
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            if (IsViewAll)
            {
                try
                {
                    IsBusy = true;
                    if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        // A row is kept when any column shown per IsColumAvailable contains the
                        // text, ignoring case. Principal Name is read from Member.Name. Has Unique
                        // Permissions is compared on its BooleanToYesNoText text. Permission level
                        // Count is matched on the digits of the RoleDefinitions count, so
                        // searching "2" keeps rows with 2 or 12 permission levels.
                        var roleAssingments = await Task.Run(() => new List<SPRoleAssignment>(_spRoleAssignments.Where(item =>
                        (IsColumAvailable("Principal Name") && !string.IsNullOrEmpty(item.Member.Name) && item.Member.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Web Title") && !string.IsNullOrEmpty(item.WebTitle) && item.WebTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||

                        (IsColumAvailable("Site Url") && !string.IsNullOrEmpty(item.SiteUrl) && item.SiteUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))||
                        (IsColumAvailable("Item Url") && !string.IsNullOrEmpty(item.ItemUrl) && item.ItemUrl.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Folder Url") && !string.IsNullOrEmpty(item.FolderUrl) && item.FolderUrl.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))||

                        (IsColumAvailable("Scope") && !string.IsNullOrEmpty(item.Scope) && item.Scope.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))||

                        (IsColumAvailable("Has Unique Permissions") && BooleanToYesNoText(item.HasUniqueRoleAssignments).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))||

                        (IsColumAvailable("List Title") && !string.IsNullOrEmpty(item.ListTitle) && item.ListTitle.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("List Url") && !string.IsNullOrEmpty(item.ListUrl) && item.ListUrl.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))||

                        (IsColumAvailable("Permission level Count") && item.RoleDefinitions.Count.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                        )));
                        Items = CollectionViewSource.GetDefaultView(roleAssingments);
                        // HasItems becomes false when no row matches, with an empty view bound.
                        HasItems = roleAssingments.Count > 0;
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
        }

        /// <summary>
        /// A pending search is cleared so the reload shows all rows. Then view-all mode awaits
        /// GenerateControlsAsync, and the embedded form fires a background load.
        /// </summary>
        public override async void RefreshReport()
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                IsSearchEnabled = false;
                SearchText = null;
            }
            if (IsViewAll)
            {
                await GenerateControlsAsync();
            }
            else
            {
                GenrateChartControl(ReportItemType);
            }
        }

        /// <summary>
        /// Skipped while IsLoadedManually is set.
        /// </summary>
        public void DateFilterChanged()
        {
            if (!IsLoadedManually)
            {
                GenrateChartControl(ReportItemType);
            }
        }

        public void ViewAll()
        {
            PublishViewAllMessage(ChartControlType.ViewData);
        }

        /// <summary>
        /// Exports the cached full list rather than the filtered view, building the target path
        /// from fileName with GetExcelPath. Exceptions are logged and not rethrown.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (ExcelGenerator excelGenerator = new ExcelGenerator())
                {
                    await Task.Run(() => excelGenerator.CreateExcelDocumentWithAttributes(_spRoleAssignments, GetExcelPath(fileName)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
        }
    }
}
