/*
 * Backs a grid of content-type comparison rows (SPContentTypeDifferences) between source and
 * target sites. The widget path, CustomWidgetReport, fills _spContentTypeDifferences from
 * GetSiteContentTypes, while StartExportingGraphData fills the same field from
 * GetContentTypeHashDifferences before it exports. Whichever ran last decides what search,
 * CloseSearch and ExportReportToExcel see. In widget mode, RefreshReport and DateFilterChanged use
 * GenerateChartControl, which does not await the load; in view-all mode they use
 * GenerateControlsAsync, which awaits it. ViewAll publishes a request for the full grid.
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
    public class SPContentTypeChartControlViewModel : GridControlBase
    {
        /// <summary>
        /// Cached comparison rows shared by search, CloseSearch and export; it stays null until a
        /// load or export fetch assigns it.
        /// </summary>
        private List<SPContentTypeDifferences> _spContentTypeDifferences;
        /// <summary>
        /// Widget-mode constructor; the optional flag turns on view-all behaviour such as search
        /// and the awaited reload.
        /// </summary>
        public SPContentTypeChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig,
            IEventAggregator eventAggregator, ReportItemType reportItemType,
            ReportModule reportsModule, List<SMResource> smResources, Connection connection,
            bool isViewAll = false) : base(
            parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// Full-view constructor: stores GraphContext for the title used by GenerateControlsAsync,
        /// together with the filter and activity labels, and sets IsViewAll unconditionally.
        /// </summary>
        public SPContentTypeChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig,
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
        /// Only CustomReport loads anything: CustomWidgetReport is started on the thread pool and
        /// not awaited, so this returns at once while IsBusy tracks the load.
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
        /// For CustomReport it sets Title from GraphContext.Name and awaits the load, so the caller
        /// resumes with the rows already bound; other report types do nothing.
        /// </summary>
        public override async Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                case ReportItemType.CustomReport:
                    Title = GraphContext.Name;
                    await CustomWidgetReport();
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// AuditFilter is set first because the hash-difference fetch reads it. The result replaces
        /// the cache before ExportReport, so a later search runs over these rows. Errors are logged
        /// and IsBusy is reset in finally.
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
                    _spContentTypeDifferences = await siteAnalytics.GetContentTypeHashDifferences(SMResources, AuditFilter);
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
        /// The analytics service wraps the try block, so it is disposed even after a logged
        /// failure.
        /// </summary>
        private async Task CustomWidgetReport()
        {
            using (var fieldReports = GoverananceConfig.GetInstance<IContentTypeAnalytics>())
            {
                try
                {
                    IsBusy = true;
                    // Columns and filters are prepared before the fetch so the grid is ready when
                    // the items are passed in.
                    InitCustomWidgetColumnsAndFilters();

                    // Reads site content types using the current SMResources and AuditFilter.
                    var contenttypes = await fieldReports.GetSiteContentTypes(SMResources, AuditFilter);

                    InitCustomWidgetItems(contenttypes, false);

                    // Cached after binding so search and export work on the rows being shown; a
                    // failed fetch leaves the previous cache in place.
                    _spContentTypeDifferences = contenttypes;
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
        /// rebinds Items to the default view of the full cached list.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);
            Items = CollectionViewSource.GetDefaultView(_spContentTypeDifferences);

            switch (ReportItemType)
            {
                case ReportItemType.IrmEnabledList:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SharingCapability"));
                    break;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Only view-all mode filters, and only when Enter is pressed with non-blank SearchText;
        /// other keys just toggle IsBusy.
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
                    // On the thread pool, rows are copied into a new list when any available
                    // column contains SearchText, ignoring case. String fields are skipped when
                    // null or empty, while DifferentHash and the two content-type ids are compared
                    // through ToString. Example: with Web Title(Source) available, "team" matches
                    // SourceWebTitle "Team Site".
                    var spContentTypeDifferences = await Task.Run(() => new List<SPContentTypeDifferences>(_spContentTypeDifferences.Where(item =>
                        (IsColumAvailable("Summary") && !string.IsNullOrEmpty(item.Summary) &&
                         item.Summary.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Site Content Class") && !string.IsNullOrEmpty(item.SiteContentClass) &&
                         item.SiteContentClass.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Content Source") && !string.IsNullOrEmpty(item.ContentSource) &&
                         item.ContentSource.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Content Target") && !string.IsNullOrEmpty(item.ContentTarget) &&
                         item.ContentTarget.Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Different Hash") &&
                         item.DifferentHash.ToString().Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Content Id(Source)") &&
                         item.SourceContentTypeId.ToString().Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Content Id(Target)") &&
                         item.TargetContentTypeId.ToString().Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Web Title(Source)") && !string.IsNullOrEmpty(item.SourceWebTitle) &&
                         item.SourceWebTitle.Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Web Title(Target)") && !string.IsNullOrEmpty(item.TargetWebTitle) &&
                         item.TargetWebTitle.Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Site Url(Source)") && !string.IsNullOrEmpty(item.SourceSiteUrl) &&
                         item.SourceSiteUrl.Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Site Url(Target)") && !string.IsNullOrEmpty(item.TargetSiteUrl) &&
                         item.TargetSiteUrl.Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Site Collection Url(Source)") && !string.IsNullOrEmpty(item.SourceSiteCollectionUrl) &&
                         item.SourceSiteCollectionUrl.Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Site Collection Url(Target)") && !string.IsNullOrEmpty(item.TargetSiteCollectionUrl) &&
                         item.TargetSiteCollectionUrl.Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase))
                    )));

                    // Binds the filtered copy; the full cache is kept for CloseSearch.
                    Items = CollectionViewSource.GetDefaultView(spContentTypeDifferences);
                    HasItems = _spContentTypeDifferences.Count > 0;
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
        /// Ends any active search, then reloads through the view-all path or the widget path.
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
            // Reloads on a date change unless IsLoadedManually is set.
            if (!IsLoadedManually) GenerateChartControl(ReportItemType);
        }


        public void ViewAll()
        {
            // Requests the full grid, keyed by the content-type chart type.
            PublishViewAllMessage(ChartControlType.SPContentTypeChartControl);
        }

        #endregion

        /// <summary>
        /// Exports the current cache on a background task to GetExcelPath(fileName); errors are
        /// logged and not passed to the caller.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (var excelGenerator = new ExcelGenerator())
                {
                    await Task.Run(() =>
                        excelGenerator.CreateExcelDocumentWithAttributes(_spContentTypeDifferences, GetExcelPath(fileName)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
        }
    }
}
