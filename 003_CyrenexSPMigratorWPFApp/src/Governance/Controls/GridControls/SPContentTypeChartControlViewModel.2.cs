/*
 * Shows SharePoint content types as a report widget grid, loaded through the content-type
 * analytics service for the base class's resources and audit filter. CustomWidgetReport does the
 * loading: GenerateChartControl starts it in the background, and GenerateControlsAsync awaits it.
 * Each load caches the full result in _SPContentTypes. Search binds a filtered copy of that list,
 * while CloseSearch and the Excel export read the full cache. Export first refetches with its own
 * audit filter, which also replaces the cache.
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
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    public class SPContentTypeChartControlViewModel : GridControlBase
    {
        /// <summary>
        /// Full, unfiltered result of the last successful load, and null until one completes.
        /// Search filters a copy of it, while CloseSearch and the Excel export read it directly.
        /// </summary>
        private List<SPContentType> _SPContentTypes;

        /// <summary>
        /// This is the embedded widget form. isViewAll decides whether RefreshReport awaits
        /// GenerateControlsAsync or fires GenerateChartControl, and whether SearchData acts at all.
        /// </summary>
        public SPContentTypeChartControlViewModel(Guid parentId, GovernanceConfigPackage governanceConfig, IEventAggregator eventAggregator,
           ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, bool isViewAll = false)
           : base(parentId, governanceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// This is the full-view form. Its graph context's name becomes the title in
        /// GenerateControlsAsync, and it always turns view-all mode on.
        /// </summary>
        public SPContentTypeChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator,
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
        /// Only CustomWidget starts a load, and any other type is ignored. The load is not awaited,
        /// so this returns at once and errors surface only through CustomWidgetReport's log.
        /// </summary>
        public void GenerateChartControl(ReportItemType reportItemType)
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
        /// BasicLevel and CustomWidget load the same way, after titling the grid from GraphContext.
        /// Other report types leave the grid as it is.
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
        /// The audit filter is stored on the base, so later loads use it too. Failures in the fetch
        /// or in ExportReport are logged rather than rethrown, and IsBusy is cleared either way.
        /// </summary>
        public override async Task StartExportingGraphData(AuditFilter auditFilter, string title = null)
        {
            try
            {
                GoverananceConfig.Logger.LogInfoMessage(@"[StartExportingGraphData]:Started");
                IsBusy = true;
                AuditFilter = auditFilter;
                using (IContentTypeAnalytics siteAnalytics = GoverananceConfig.GetInstance<IContentTypeAnalytics>())
                {
                    var contentTypes = await siteAnalytics.GetContentTypes(SMResources, AuditFilter);
                    // Cast builds a new list from whatever sequence the service returns, and that
                    // list replaces the cache.
                    _SPContentTypes = contentTypes.Cast<SPContentType>().ToList();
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
        /// Columns and filters are set up before the fetch. The result is then bound as rows and
        /// cached for search and export. If an exception occurs, both steps are skipped and the
        /// previous cache stays.
        /// </summary>
        private async Task CustomWidgetReport()
        {
            using (IContentTypeAnalytics contentTypeAnalytics = GoverananceConfig.GetInstance<IContentTypeAnalytics>())
            {
                try
                {
                    IsBusy = true;
                    InitCustomWidgetColumnsAndFilters();
                    var contentTypes = await contentTypeAnalytics.GetContentTypes(SMResources, AuditFilter);
                    InitCustomWidgetItems(contentTypes);
                    _SPContentTypes = contentTypes;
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
        /// Restores the grid after a search by clearing the text, going back to the page saved in
        /// _tempPageIndex and, after a 600 ms wait, rebinding the full cached list.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);
            Items = CollectionViewSource.GetDefaultView(_SPContentTypes);
            // Only SPWebSharingCapabilityDetailTrend is grouped, on SharingCapability; every other
            // type shows ungrouped rows.
            switch (ReportItemType)
            {
                case ReportItemType.SPWebSharingCapabilityDetailTrend:
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SharingCapability"));
                    break;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Acts only in view-all mode, on the Return key with non-blank search text.
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            if (IsViewAll)
            {
                try
                {
                    if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        // The stored text is lowercased, but the matching below ignores case
                        // anyway.
                        SearchText = SearchText.ToLower();
                        // A row matches when any visible column contains the text. Columns hidden
                        // per IsColumAvailable are skipped, and null or empty strings never match.
                        // Boolean flags are tested on their BooleanToYesNoText form, and
                        // ParentType on its ToString text. The filter runs on a pool thread and
                        // builds a new list, leaving _SPContentTypes whole.
                        var SPContentType = await Task.Run(() => new List<SPContentType>(_SPContentTypes.Where(item =>
                        (IsColumAvailable("Name") && !string.IsNullOrEmpty(item.Name) && item.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Description") && !string.IsNullOrEmpty(item.Description) && item.Description.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||

                        (IsColumAvailable("Document template") && !string.IsNullOrEmpty(item.DocumentTemplate) && item.DocumentTemplate.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Hidden") && BooleanToYesNoText(item.Hidden).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Is built in") && BooleanToYesNoText(item.IsBuiltIn).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Is Document Set") && BooleanToYesNoText(item.IsDocumentSet).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Is Folder") && BooleanToYesNoText(item.IsFolder).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Is Form") && BooleanToYesNoText(item.IsForm).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Scope") && !string.IsNullOrEmpty(item.Scope) && item.Scope.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("SchemaXml") && !string.IsNullOrEmpty(item.SchemaXml) && item.SchemaXml.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Group") && !string.IsNullOrEmpty(item.Group) && item.Group.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Parent content type id") && !string.IsNullOrEmpty(item.ParentContentTypeId) && item.ParentContentTypeId.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                        (IsColumAvailable("Parent type") && item.ParentType.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                        )));
                        Items = CollectionViewSource.GetDefaultView(SPContentType);
                        // When nothing matches, an empty view is bound and HasItems becomes false.
                        HasItems = SPContentType.Count > 0;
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
        /// An active search is dropped first, so the reload shows unfiltered rows. View-all mode
        /// awaits the reload, while the embedded form starts it in the background.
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
                GenerateChartControl(ReportItemType);
            }
        }

        /// <summary>
        /// Does nothing while IsLoadedManually is set, so a date-filter change never reloads such a
        /// widget.
        /// </summary>
        public void DateFilterChanged()
        {
            if (!IsLoadedManually)
            {
                GenerateChartControl(ReportItemType);
            }
        }

        public void ViewAll()
        {
            PublishViewAllMessage(ChartControlType.ViewData);
        }

        /// <summary>
        /// Writes the cached full list, not the search result, to the path GetExcelPath builds from
        /// fileName. Errors are logged, not rethrown.
        /// </summary>
        public override  async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (ExcelGenerator excelGenerator = new ExcelGenerator())
                {
                   await Task.Run(() =>excelGenerator.CreateExcelDocumentWithAttributes(_SPContentTypes, GetExcelPath(fileName)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
        }
    }
}
