/*
 * Backs a grid of site columns (SPColumn). Rows reach _spColumns by two paths: CustomWidgetReport,
 * used by custom and basic-level reports, and StartExportingGraphData, which fetches and then
 * exports. Both call GetSiteColumns with SMResources and the current AuditFilter. Search filters a
 * copy of the cached rows, CloseSearch rebinds the full cache and ExportReportToExcel writes it.
 * In widget mode, RefreshReport and DateFilterChanged trigger GenerateChartControl, which starts a
 * load without awaiting it; in view-all mode they use GenerateControlsAsync, which awaits the
 * load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    public class SPColumnGridChartControlViewModel : GridControlBase
    {
        /// <summary>
        /// Last fetched site columns, shared by search, CloseSearch and export; it stays null until
        /// one of the two load paths assigns it.
        /// </summary>
        private List<SPColumn> _spColumns;

        /// <summary>
        /// Widget-mode constructor; the optional flag decides whether search and the awaited
        /// view-all reload apply.
        /// </summary>
        public SPColumnGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig,
            IEventAggregator eventAggregator, ReportItemType reportItemType,
            ReportModule reportsModule, List<SMResource> smResources, Connection connection,
            bool isViewAll = false) : base(
            parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// Full-view constructor: stores GraphContext, whose Name GenerateControlsAsync uses as the
        /// title, plus the filter and activity labels, and sets view-all mode unconditionally.
        /// </summary>
        public SPColumnGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig,
            IEventAggregator eventAggregator, ReportItemType reportItemType, ReportModule reportsModule,
            List<SMResource> smResources, Connection connection, GraphContext graphContext, string filterText, string activityName
        ) :
            base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            GraphContext = graphContext;
            ViewFilterText = filterText;
            ActivityText = activityName;
            IsViewAll = true;
        }

         
        /// <summary>
        /// Widget-mode loader: only CustomReport loads anything. It starts CustomWidgetReport on
        /// the thread pool without awaiting it, so this method returns before the rows arrive, and
        /// IsBusy is the only sign that the load is running.
        /// </summary>
        public void GenerateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.CustomReport:
                    Task.Run(CustomWidgetReport);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// View-all loader: for BasicLevel and CustomReport it titles the grid from GraphContext
        /// and awaits the load, so the caller continues only after the rows are bound; other report
        /// types do nothing.
        /// </summary>
        public override async Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                case ReportItemType.BasicLevel:
                case ReportItemType.CustomReport:
                    Title = GraphContext.Name;
                    await CustomWidgetReport();
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// AuditFilter is assigned first because GetSiteColumns reads it. The cache is replaced
        /// before ExportReport runs, and errors are logged rather than rethrown, with IsBusy reset
        /// in finally.
        /// </summary>
        public override async Task StartExportingGraphData(AuditFilter auditFilter, string title = null)
        {
            try
            {
                GoverananceConfig.Logger.LogInfoMessage("[StartExportingGraphData]:Started");
                IsBusy = true;
                AuditFilter = auditFilter;

                using (var siteAnalytics = GoverananceConfig.GetInstance<IContentTypeAnalytics>())
                {
                    _spColumns = await siteAnalytics.GetSiteColumns(SMResources, AuditFilter);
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

        #region Custom widget report

        /// <summary>
        /// The service is disposed after the try block completes, so a logged failure still
        /// releases it.
        /// </summary>
        private async Task CustomWidgetReport()
        {
            using (var fieldReports =
                GoverananceConfig.GetInstance<IContentTypeAnalytics>())
            {
                try
                {
                    IsBusy = true;
                    // Columns and filters are set up before the fetch so the grid is configured
                    // when the items are handed over.
                    InitCustomWidgetColumnsAndFilters();

                    var columns = await fieldReports.GetSiteColumns(SMResources, AuditFilter);

                    // Passes the fetched rows to the grid with false as the second argument of
                    // InitCustomWidgetItems.
                    InitCustomWidgetItems(columns, false);

                    // Caching after binding keeps search and export on the same rows the grid
                    // shows; if the fetch throws, the previous cache is kept.
                    _spColumns = columns;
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

        #endregion

        #region Public methods/Events

        /// <summary>
        /// Leaves search mode: restores the page from _tempPageIndex, waits 600 ms while busy, then
        /// rebinds Items to the default view of the full _spColumns list.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);
            Items = CollectionViewSource.GetDefaultView(_spColumns);

            switch (ReportItemType)
            {
                case ReportItemType.IrmEnabledList:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SharingCapability"));
                    break;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Filters only in view-all mode and only when Enter is pressed with non-blank SearchText;
        /// other keys only toggle IsBusy.
        /// </summary>
        public async void SearchData(System.Windows.Input.KeyEventArgs e)
        {
            if (IsViewAll == false)
                return;

            try
            {
                IsBusy = true;
                if (System.Windows.Input.Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                {
                    // A row matches when any column that IsColumAvailable accepts contains
                    // SearchText, ignoring case. Text fields are tested directly and boolean
                    // fields through their BooleanToYesNoText wording. The nullable Sortable is
                    // tested only when it has a value, so a row without one never matches on that
                    // column. Example: with Display Name available, "modified" matches DisplayName
                    // "Last Modified". The scan runs on the thread pool.
                    var spColumn = await Task.Run(() => new List<SPColumn>(_spColumns.Where(item =>
                        (IsColumAvailable("Display Name") && !string.IsNullOrEmpty(item.DisplayName) &&
                         item.DisplayName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Description") && !string.IsNullOrEmpty(item.Description) &&
                         item.Description.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Document template") && !string.IsNullOrEmpty(item.SourceID) &&
                         item.SourceID.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Hidden") &&
                         BooleanToYesNoText(item.Hidden).Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("List Title") &&
                         item.ListTitle.ToString().Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Web Title") &&
                         item.WebTitle.ToString().Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Site Url") &&
                         item.SiteUrl.ToString().Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Is built in") &&
                         BooleanToYesNoText(item.IsBuiltIn).Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Sortable") && item.Sortable.HasValue &&
                         BooleanToYesNoText(item.Sortable.Value).Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Sealed") &&
                         BooleanToYesNoText(item.Sealed).Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Is Unknown Type") &&
                         BooleanToYesNoText(item.IsUnknownType).Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Is Read Only") && !string.IsNullOrEmpty(item.ReadOnlyField.ToString()) &&
                         BooleanToYesNoText(item.ReadOnlyField).Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Indexed") && !string.IsNullOrEmpty(item.Indexed.ToString()) &&
                         BooleanToYesNoText(item.Indexed).Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase))
                    )));

                    // Binds the grid to the filtered copy while _spColumns keeps every row for
                    // CloseSearch.
                    Items = CollectionViewSource.GetDefaultView(spColumn);
                    HasItems = _spColumns.Count > 0;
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
        /// Clears an active search, then reloads through the awaited view-all path or the widget
        /// path.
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
                return;
            }

            GenerateChartControl(ReportItemType);
        }

        public void DateFilterChanged()
        {
            // Date changes reload the widget unless IsLoadedManually is set.
            if (!IsLoadedManually) GenerateChartControl(ReportItemType);
        }

        public void ViewAll()
        {
            // Asks for the full-grid view, keyed by the site-column chart type.
            PublishViewAllMessage(ChartControlType.SPColumnGridChartControl);
        }

        #endregion

        /// <summary>
        /// Exports the cached columns on a background task to the path built by GetExcelPath;
        /// failures are logged only, so the caller gets no error signal.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (var excelGenerator = new ExcelGenerator())
                {
                    await Task.Run(() =>
                        excelGenerator.CreateExcelDocumentWithAttributes(_spColumns, GetExcelPath(fileName)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
        }
    }
}
