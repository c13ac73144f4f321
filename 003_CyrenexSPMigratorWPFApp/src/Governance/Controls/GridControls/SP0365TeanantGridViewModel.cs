/*
 * Backs a grid of tenant domain rows (SP0365Domain). StartExportingGraphData fetches the rows
 * through IContentTypeAnalytics for the current SMResources and AuditFilter, caches them in
 * _sp0365Domain and then exports them. That cached list feeds the search filter, the unfiltered
 * view that CloseSearch restores and the Excel export, so those show rows only after a fetch has
 * stored some. RefreshReport and DateFilterChanged route to GenerateControlsAsync in view-all mode
 * and to GenerateChartControl otherwise, and ViewAll requests a full view through a published
 * message.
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
    public class SP0365TeanantGridViewModel : GridControlBase
    {
        /// <summary>
        /// Rows from the last fetch, read by search, CloseSearch and the Excel export; it stays
        /// null until StartExportingGraphData assigns it.
        /// </summary>
        private List<SP0365Domain> _sp0365Domain;

        /// <summary>
        /// Widget-mode constructor: hands the shared context to GridControlBase and lets the caller
        /// choose view-all mode, the only mode in which SearchData filters.
        /// </summary>
        public SP0365TeanantGridViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig,
            IEventAggregator eventAggregator, ReportItemType reportItemType,
            ReportModule reportsModule, List<SMResource> smResources, Connection connection,
            bool isViewAll = false) : base(
            parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// Full-view constructor: keeps the graph context and the filter and activity labels, and
        /// sets IsViewAll unconditionally so that search works and RefreshReport goes through
        /// GenerateControlsAsync.
        /// </summary>
        public SP0365TeanantGridViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig,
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

         
        public void GenerateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                default:
                    break;
            }
        }

        public override async Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                default:
                    break;
            }
        }


        /// <summary>
        /// AuditFilter is set before the fetch because the analytics call reads it, and the service
        /// is disposed once the rows are cached; failures are logged and swallowed, and IsBusy is
        /// cleared in finally either way.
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
                    _sp0365Domain = await siteAnalytics.Get0365TenantItems(SMResources, AuditFilter);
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

        #region Public methods/Events

        /// <summary>
        /// Leaves search mode: restores the page index from _tempPageIndex, waits 600 ms with
        /// IsBusy set, then rebinds Items to the default view of the full cached list, replacing
        /// the filtered view that SearchData bound.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);
            Items = CollectionViewSource.GetDefaultView(_sp0365Domain);

            switch (ReportItemType)
            {
                case ReportItemType.IrmEnabledList:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SharingCapability"));
                    break;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Filters only in view-all mode and only on Enter with non-blank SearchText; any other key
        /// just toggles IsBusy on and off.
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
                    // Runs on the thread pool and copies matches into a new list, so the cache
                    // stays whole for CloseSearch. A row matches when any column that
                    // IsColumAvailable accepts contains SearchText, ignoring case; for example
                    // "alpha" matches SubdomainName "Alpha-dev" when the Title or URL column is
                    // available.
                    var sPListColumns = await Task.Run(() => new List<SP0365Domain>(_sp0365Domain.Where(item =>
                        (IsColumAvailable("Title") && !string.IsNullOrEmpty(item.SubdomainName) &&
                         item.SubdomainName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Site created") && !string.IsNullOrEmpty(item.Created.ToString()) &&
                         item.Created.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Owner") && !string.IsNullOrEmpty(item.ManagedPath) &&
                         item.ManagedPath.Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("URL") && !string.IsNullOrEmpty(item.SubdomainName) &&
                         item.SubdomainName.Contains(SearchText,
                             StringComparison.InvariantCultureIgnoreCase)) 
                        )));

                    Items = CollectionViewSource.GetDefaultView(sPListColumns);
                    HasItems = _sp0365Domain.Count > 0;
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

        #endregion

        /// <summary>
        /// Ends an active search first, then reloads through the mode-specific path.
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
            // Requests the full-grid view, keyed by this control's chart type.
            PublishViewAllMessage(ChartControlType.SP0365TeanantGrid);
        }
        /// <summary>
        /// Writes the cached rows on a background task to the path that GetExcelPath builds from
        /// fileName; errors are logged and not rethrown, so the caller sees no difference between a
        /// failed export and a good one.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (var excelGenerator = new ExcelGenerator())
                {
                    await Task.Run(() =>
                        excelGenerator.CreateExcelDocumentWithAttributes(_sp0365Domain, GetExcelPath(fileName)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
        }
    }
}
