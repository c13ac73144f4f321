/*
 * Backs a grid of SP0365Document rows. StartExportingGraphData fetches them through
 * Get0365Document with the current SMResources and AuditFilter, caches them in _spOneDrive and
 * exports them. CloseSearch rebinds the grid to that cache and ExportReportToExcel writes it out.
 * RefreshReport and DateFilterChanged route to the view-all or widget loader, and ViewAll
 * publishes a request keyed by the role-assignment chart type.
 */
using System;
using System.Collections.Generic;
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
    public class SPRoleAssignmentGridChartControlViewModel : GridControlBase
    {
        /// <summary>
        /// Documents from the last export fetch, used by CloseSearch and the Excel export; it stays
        /// null until StartExportingGraphData assigns it.
        /// </summary>
        private List<SP0365Document> _spOneDrive;

        /// <summary>
        /// Widget-mode constructor; the optional flag selects view-all mode, which SearchData
        /// requires.
        /// </summary>
        public SPRoleAssignmentGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig,
            IEventAggregator eventAggregator, ReportItemType reportItemType,
            ReportModule reportsModule, List<SMResource> smResources, Connection connection,
            bool isViewAll = false) : base(
            parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// Full-view constructor: stores the graph context and the filter and activity labels, and
        /// sets IsViewAll unconditionally.
        /// </summary>
        public SPRoleAssignmentGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig,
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
        /// AuditFilter is set before the fetch that reads it, and the cache is replaced before
        /// ExportReport; failures are logged and swallowed, with IsBusy cleared in finally.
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
                    _spOneDrive = await siteAnalytics.Get0365Document(SMResources, AuditFilter);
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
        /// Leaves search mode: restores the page from _tempPageIndex, waits 600 ms while busy, then
        /// rebinds Items to the default view of the full _spOneDrive list.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);
            Items = CollectionViewSource.GetDefaultView(_spOneDrive);

            switch (ReportItemType)
            {
                case ReportItemType.IrmEnabledList:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SharingCapability"));
                    break;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Acts only in view-all mode, and only on Enter with non-blank SearchText.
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
                    
                    List<SP0365Document> spOneDriveFiltered = null;

                    Items = CollectionViewSource.GetDefaultView(spOneDriveFiltered);
                    HasItems = _spOneDrive.Count > 0;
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
        /// Clears any active search, then reloads through GenerateControlsAsync in view-all mode or
        /// GenerateChartControl otherwise.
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
            // Requests the full grid, keyed by the role-assignment chart type.
            PublishViewAllMessage(ChartControlType.RoleAssignmentGridChartControl);
        }

        #endregion

        /// <summary>
        /// Writes the cached documents on a background task to the path from GetExcelPath; failures
        /// are logged, not rethrown.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (var excelGenerator = new ExcelGenerator())
                {
                    await Task.Run(() =>
                        excelGenerator.CreateExcelDocumentWithAttributes(_spOneDrive, GetExcelPath(fileName)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
        }
    }
}
