/*
 * Drives a governance dashboard widget that reports on documents: last modified, unique
 * permissions, externally shared, and documents grouped by author email. It shows each report
 * either as a compact widget or as a full grid. GenerateChartControl starts the matching loader in
 * the background for the compact widget. GenerateControlsAsync first lays out the grid columns and
 * then runs the same loader. Each loader fills the audit filter dates; when IsViewAll is set, it
 * also clears the row limit, applies the chosen columns and any pending view filter. It then
 * queries DocumentsAnalytics and exposes the result as a collection view. The unfiltered result is
 * kept in _rawSMItems, which search, search reset and Excel export reuse.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// Holds the report state for one document widget; IsBusy, AuditFilter, Items, GridSettings and
    /// the column lists used here come from GridControlBase.
    /// </summary>
    public class SMItemGridChartControlViewModel : GridControlBase
    {
        /// <summary>
        /// Latest unfiltered result set, stored only in view-all mode or by the BasicLevel branch.
        /// Search filters this list instead of querying again, and export writes it out unchanged.
        /// </summary>
        private List<SMItem> _rawSMItems;

        /// <summary>
        /// Compact-widget constructor. isViewall defaults to false, so the loaders use a fixed
        /// column list per report and keep the filter's own row limit.
        /// </summary>
        public SMItemGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator,
            ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection, bool isViewall = false) :
            base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewall;
        }

        /// <summary>
        /// Constructor for the drilled-in full grid. It forces view-all mode and keeps the graph
        /// context, the filter text and the activity name. On the next load, PrepareViewFilters
        /// turns the filter text into a Web Title filter.
        /// </summary>
        public SMItemGridChartControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator,
            ReportItemType reportItemType, ReportModule reportsModule, List<SMResource> smResources, Connection connection,
            GraphContext graphContext, string filterText, string activityName) :
            base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection, graphContext)
        {
            IsViewAll = true;
            GraphContext = graphContext;
            ViewFilterText = filterText;
            ActivityText = activityName;
        }

        /// <summary>
        /// Sets the title and starts the loader for the given report type without waiting for it,
        /// so the call returns at once and IsBusy reports progress. An unmatched type only hides
        /// the advanced filter.
        /// </summary>
        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.DocumentsLastModified:
                    Title = "Documents last modified";
                    // The loaders return void, so Task.Run only starts them; each loader catches
                    // and logs its own exceptions.
                    Task.Run(() => DocumentsLastModified());
                    break;
                case ReportItemType.DocumentsWithUniquePermission:
                    Title = "Documents with unique permissions";
                    Task.Run(() => PrepareUniquePermissionDocuements());
                    break;
                case ReportItemType.ExternallySharedDocuments:
                    Title = "External shared documents";
                    Task.Run(() => PrepareExternalSharedDocuments());
                    break;
                case ReportItemType.UsersAndOwnerDocuments:
                    Title = "Users documents";
                    Task.Run(() => PrepareUsersAndOwnerDocuments());
                    break;
            }

            IsAdvanceFilterVisible = false;
        }

        /// <summary>
        /// Builds the full-grid layout for ReportItemType, meaning the column order and the column
        /// picker list, before running the matching loader. Because each loader returns void, the
        /// awaited Task.Run completes once the loader reaches its first pending await, not when its
        /// data has arrived.
        /// </summary>
        public async override Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                case ReportItemType.BasicLevel:
                    // A saved chart's full grid (the dashboard's View all): the documents of its
                    // resources, with the chart's name, period and filters.
                    InitCustomWidgetColumnsAndFilters();
                    // A null result becomes an empty list, so InitCustomWidgetItems always
                    // receives a list. The 0 passed here is the same value the view-all loaders
                    // put into AuditFilter.Limit.
                    _rawSMItems = await DocumentsAnalytics.GetDocumentProperties(Connection, SMResources, 0) ?? new List<SMItem>();
                    InitCustomWidgetItems(_rawSMItems);
                    break;
                case ReportItemType.DocumentsLastModified:
                    Title = "Documents last modified";
                    // Pins the leading columns to fixed positions: List Title at 0, List Item
                    // Title at 1, Web Title at 2 and Item Url at 3.
                    DataGridColumnOrders = new List<DataGridHeader>
                    {
                        new DataGridHeader
                        {
                            Name = "List Title",
                            ColumnIndex = 0
                        },
                        new DataGridHeader
                        {
                            Name = "List Item Title",
                            ColumnIndex = 1
                        },
                        new DataGridHeader
                        {
                            Name = "Web Title",
                            ColumnIndex = 2
                        },
                        new DataGridHeader
                        {
                            Name = "Item Url",
                            ColumnIndex = 3
                        }
                    };
                    // This branch differs from the unique-permission branch's column list only in
                    // the argument, true here and false there.
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetDocumentAnalyticsColumns(true));

                    await Task.Run(() => DocumentsLastModified());
                    break;
                case ReportItemType.DocumentsWithUniquePermission:
                    Title = "Documents with unique permissions";
                    // The unique-permission query receives only AuditFilter.Limit, never the
                    // dates, so the date picker is hidden.
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnOrders = new List<DataGridHeader>
                    {
                        new DataGridHeader
                        {
                            Name = "List Title",
                            ColumnIndex = 0
                        },
                        new DataGridHeader
                        {
                            Name = "List Item Title",
                            ColumnIndex = 1
                        },
                        new DataGridHeader
                        {
                            Name = "Web Title",
                            ColumnIndex = 2
                        },
                        new DataGridHeader
                        {
                            Name = "Item Url",
                            ColumnIndex = 3
                        }
                    };
                    DataGridColumnNames = new BindableCollection<DataGridHeader>(ModelHelper.GetDocumentAnalyticsColumns(false));
                    await Task.Run(() => PrepareUniquePermissionDocuements());
                    break;
                case ReportItemType.ExternallySharedDocuments:
                    Title = "External shared documents";
                    // Externally shared documents have no List Title column in this layout, so the
                    // order starts with List Item Title at index 0.
                    DataGridColumnOrders = new List<DataGridHeader>
                    {
                        new DataGridHeader
                        {
                            Name = "List Item Title",
                            ColumnIndex = 0
                        },
                        new DataGridHeader
                        {
                            Name = "Web Title",
                            ColumnIndex = 1
                        },
                        new DataGridHeader
                        {
                            Name = "Item Url",
                            ColumnIndex = 2
                        }
                    };
                    // The column picker starts with the SelectAll entry and then lists each column
                    // with its initial checked state. The three entries with CanEnable false, List
                    // Item Title, Item Url and Web Title, are the same three columns the compact
                    // view uses for this report.
                    DataGridColumnNames = new BindableCollection<DataGridHeader>
                    {
                        new DataGridHeader
                        {
                            Name = Constant.SelectAll
                        },
                        new DataGridHeader
                        {
                            Name = "List Item Title",
                            IsSelected = true,
                            CanEnable = false
                        },
                        new DataGridHeader
                        {
                            Name = "Item Url",
                            IsSelected = true,
                            CanEnable = false
                        },
                        new DataGridHeader
                        {
                            Name = "Item Id",
                            IsSelected = false
                        },
                        new DataGridHeader
                        {
                            Name = "Web Title",
                            IsSelected = true,
                            CanEnable = false
                        },
                        new DataGridHeader
                        {
                            Name = "Web Id",
                            IsSelected = true
                        },
                        new DataGridHeader
                        {
                            Name = "Folder Url",
                            IsSelected = true
                        },
                        new DataGridHeader
                        {
                            Name = "Site Url",
                            IsSelected = true
                        },
                        new DataGridHeader
                        {
                            Name = "Site Collection Url",
                            IsSelected = true
                        },
                        new DataGridHeader
                        {
                            Name = "Site Id",
                            IsSelected = false
                        },
                    };
                    await Task.Run(() => PrepareExternalSharedDocuments());
                    break;
                case ReportItemType.UsersAndOwnerDocuments:

                    // All four data columns start checked, and they match the fixed column list
                    // the compact view uses for this report.
                    var columns = new BindableCollection<DataGridHeader>
                    {
                        new DataGridHeader
                        {
                            Name = Constant.SelectAll
                        },
                        new DataGridHeader
                        {
                            Name = "List Item Title",
                            IsSelected = true
                        },
                        new DataGridHeader
                        {
                            Name = "Item Url",
                            IsSelected = true
                        },
                        new DataGridHeader
                        {
                            Name = "Item Id",
                            IsSelected = true
                        },
                        new DataGridHeader
                        {
                            Name = "Web Title",
                            IsSelected = true
                        }
                    };

                    DataGridColumnNames = columns;

                    Title = "Users documents";

                    await Task.Run(() => PrepareUsersAndOwnerDocuments());
                    break;
            }

            // Runs after the loader has started, for every report type including unmatched ones.
            IsAdvanceFilterVisible = false;
        }

        /// <summary>
        /// Loads the last-modified report. Dates are filled first. In view-all mode, the chosen
        /// columns and any pending view filter are applied before the query; otherwise a fixed
        /// four-column list is used. The result becomes Items on the UI thread. In view-all mode it
        /// is also copied into _rawSMItems and sorted. Because the method is async void, callers
        /// cannot await its end; errors are logged and IsBusy is cleared in finally.
        /// </summary>
        public async void DocumentsLastModified()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                if (IsViewAll)
                {
                    // The full grid sets the limit to 0; the compact widget keeps whatever limit
                    // AuditFilter already holds.
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    PrepareViewFilters();
                }
                else SelectedColumnNames = new List<string> { "List Item Title", "Item Url", "List Title", "Web Title" };

                // Added after PrepareViewFilters, so both the view filter and the date filter are
                // in AuditFilter before the query. Only this report adds a date filter and passes
                // the whole AuditFilter rather than just its limit.
                AppendDateFilter("Documents last modified");
                var docs = await DocumentsAnalytics.GetInActiveDocuments(Connection, SMResources, AuditFilter);

                if (docs != null)
                {
                    // The view is created through the dispatcher because the loader may be running
                    // on a pool thread after Task.Run.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() => Items = CollectionViewSource.GetDefaultView(docs)));
                }
                if (IsViewAll)
                {
                    _rawSMItems = new List<SMItem>(docs);
                    // Runs after the Items assignment has been awaited, so the sort applies to the
                    // new view and not the previous one.
                    await SortItems();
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

        public async void PrepareUniquePermissionDocuements()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    PrepareViewFilters();
                }
                else
                {
                    // Repeats the hiding done in GenerateControlsAsync, because the compact path
                    // reaches this loader through GenerateChartControl and never goes through that
                    // method.
                    DateFilterVisibility = Visibility.Collapsed;
                    SelectedColumnNames = new List<string> { "List Item Title", "Item Url", "List Title", "Web Title" };
                }
                // Only the limit is passed, so the dates filled above cannot narrow this query.
                var docs = await DocumentsAnalytics.GetUniquePermissionDocuments(Connection, SMResources, AuditFilter.Limit);
                if (docs != null)
                {
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() => Items = CollectionViewSource.GetDefaultView(docs)));
                }
                if (IsViewAll)
                {
                    _rawSMItems = new List<SMItem>(docs);
                    await SortItems();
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

        public async void PrepareExternalSharedDocuments()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    PrepareViewFilters();
                }
                else SelectedColumnNames = new List<string> { "List Item Title", "Item Url", "Web Title" };
                var docs = await DocumentsAnalytics.GetExternallySharedDocuments(Connection, SMResources, AuditFilter.Limit);
                if (docs != null)
                {
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() => Items = CollectionViewSource.GetDefaultView(docs)));
                }
                if (IsViewAll)
                {
                    _rawSMItems = new List<SMItem>(docs);
                    await SortItems();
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

        public async void PrepareUsersAndOwnerDocuments()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    PrepareViewFilters();
                }
                else SelectedColumnNames = new List<string> { "List Item Title", "Item Url", "Item Id", "Web Title" };
                var docs = await DocumentsAnalytics.GetDocumentProperties(Connection, SMResources, AuditFilter.Limit);
                if (docs != null)
                {
                    // Drops documents without a File and groups the rest by author email. A null
                    // Author yields a null key, so all such documents fall into one group. Unlike
                    // the other loaders, this assignment is not routed through the dispatcher.
                    Items = CollectionViewSource.GetDefaultView(docs.Where(s => s.File != null)
                        .GroupBy(s => s.File.Author?.Email));
                }
                if (IsViewAll)
                {
                    // Keeps the ungrouped documents, so search and export work on individual items
                    // rather than on the author groups.
                    _rawSMItems = new List<SMItem>(docs);
                    await SortItems();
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
        /// Adds sorting to the view currently in Items, on the UI thread. Last-modified reports
        /// sort newest first by LastModifiedDateTime, and unique-permission reports sort by
        /// WebTitle. Every other type is grouped by WebTitle and ordered by ItemTitle within each
        /// group. Descriptions are added to the view's existing ones; they do not replace them.
        /// </summary>
        private async Task SortItems()
        {
            try
            {
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    switch (ReportItemType)
                    {
                        case ReportItemType.DocumentsLastModified:
                            Items.SortDescriptions.Add(new SortDescription("LastModifiedDateTime", ListSortDirection.Descending));

                            break;
                        case ReportItemType.DocumentsWithUniquePermission:
                            Items.SortDescriptions.Add(new SortDescription("WebTitle", ListSortDirection.Ascending));
                            break;
                        default:
                            Items.GroupDescriptions.Add(new PropertyGroupDescription("WebTitle"));
                            Items.SortDescriptions.Add(new SortDescription("ItemTitle", ListSortDirection.Ascending));
                            break;
                    }
                }));
            }
            catch (Exception ex)
            {
                GoverananceConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Performs the same steps as PrepareUsersAndOwnerDocuments, but returns a Task, so a
        /// caller can await the whole load, including the query.
        /// </summary>
        public async Task CustomWidgetReport()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    PrepareViewFilters();
                }
                else SelectedColumnNames = new List<string> { "List Item Title", "Item Url", "Item Id", "Web Title" };
                var docs = await DocumentsAnalytics.GetDocumentProperties(Connection, SMResources, AuditFilter.Limit);
                if (docs != null)
                {
                    Items = CollectionViewSource.GetDefaultView(docs.Where(s => s.File != null)
                        .GroupBy(s => s.File.Author?.Email));
                }
                if (IsViewAll)
                {
                    _rawSMItems = new List<SMItem>(docs);
                    await SortItems();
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
        /// Turns pending ViewFilterText into a Web Title filter. The filter goes both into the
        /// query filter and into the visible filter list. The text is then cleared, so the empty
        /// check stops a later reload from adding the same filter twice.
        /// </summary>
        private void PrepareViewFilters()
        {
            if (!string.IsNullOrEmpty(ViewFilterText))
            {
                var currentViewFilter = CreateCustomValueFilter(ViewFilterText, "Web Title");
                AuditFilter.ViewFilters.Add(currentViewFilter);
                ViewFilters.Add(PrepareGovernanceViewFilter(currentViewFilter));
                ViewFilterText = string.Empty;
                IsFilterApplied = true;
            }
        }

        /// <summary>
        /// Leaves search mode: restores the page index saved in _tempPageIndex, waits 600 ms, then
        /// shows the full _rawSMItems again with the report's sort applied.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);
            Items = CollectionViewSource.GetDefaultView(_rawSMItems);
            await SortItems();
            IsBusy = false;
        }

        /// <summary>
        /// Acts only in view-all mode, and only when Enter is pressed with non-blank text. An item
        /// in _rawSMItems matches if any column that IsColumAvailable accepts contains the text,
        /// ignoring case. Site and item ids are compared through their string form. For example,
        /// searching "hr" with Web Title available matches a WebTitle of "Finance-HR". The
        /// filtering runs on a pool thread.
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            if (IsViewAll)
            {
                try
                {
                    if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        SearchText = SearchText.ToLower();
                        var smItems = await Task.Run(() => new List<SMItem>(_rawSMItems.Where(audit =>
                                   (IsColumAvailable("List Item Title") && audit.ItemTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                   (IsColumAvailable("Item Url") && audit.ItemUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                   (IsColumAvailable("Folder Url") && audit.FolderUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                   (IsColumAvailable("Web Title") && audit.WebTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                   (IsColumAvailable("List Title") && audit.ListTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                   (IsColumAvailable("Site Url") && audit.SiteUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                   (IsColumAvailable("Site Id") && audit.SiteId.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                   (IsColumAvailable("Item Id") && audit.ItemUniqueId.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                   (IsColumAvailable("List Url") && audit.ListUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                                   )));
                        // Search hits replace Items, while _rawSMItems stays whole, so CloseSearch
                        // can restore the full list.
                        Items = CollectionViewSource.GetDefaultView(smItems);
                        await SortItems();

                    }
                }
                catch (Exception ex)
                {
                    GoverananceConfig.Logger.LogException(ex);
                }
                finally
                {
                    // Runs for every key press in view-all mode, including keys that start no
                    // search.
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Clears any active search first, then reloads the data. The full grid goes through
        /// GenerateControlsAsync, so its columns are rebuilt; the compact widget goes through
        /// GenerateChartControl.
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
            else GenerateChartControl(ReportItemType);
        }

        /// <summary>
        /// Shows one page of webs in Items, on the UI thread. The page size is CurrentItemsPerPage
        /// in view-all mode and 5 otherwise. The page count rounds up: 12 webs at 5 per page give 3
        /// pages, and page 3 is Skip(10).Take(5), which holds 2 webs. A null list leaves everything
        /// unchanged.
        /// </summary>
        public async void RefreshReports(List<SMWeb> gridItems, bool isRefresh = false)
        {
            try
            {
                if (gridItems != null)
                {
                    IsBusy = true;
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        TotalItems = GridSettings.TotalRecords = gridItems.Count;
                        GridSettings.ItemsPerPage = IsViewAll ? CurrentItemsPerPage : 5;
                        GridSettings.TotalPages = (int)Math.Ceiling((float)GridSettings.TotalRecords / GridSettings.ItemsPerPage);
                        // TotalPages still holds the previous count at this point, so the
                        // comparison detects a changed page count; that change, or an explicit
                        // refresh, sends the view back to page 1.
                        if (isRefresh || !(TotalPages == GridSettings.TotalPages)) GridSettings.PageIndex = 1;
                        Items = CollectionViewSource.GetDefaultView(gridItems.Skip((GridSettings.PageIndex - 1) * GridSettings.ItemsPerPage).Take(GridSettings.ItemsPerPage));
                        TotalPages = GridSettings.TotalPages;
                        // With no records there are 0 pages, so the displayed page index is 0
                        // rather than 1.
                        CurrentPageIndex = TotalPages == 0 ? 0 : GridSettings.PageIndex;
                        HasItems = gridItems.Any();
                        IsBusy = false;
                    }));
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
        /// Reloads the compact widget after the date range changes, unless IsLoadedManually is set.
        /// </summary>
        public void DateFilterChanged()
        {
            if (!IsLoadedManually) GenerateChartControl(ReportItemType);
        }

        /// <summary>
        /// Hands the default item grid widget type to the base publish helper to request the
        /// full-grid view.
        /// </summary>
        public void ViewAll()
        {
            PublishViewAllMessage(ChartControlType.DefaultItemGridChartWidget);
        }

        /// <summary>
        /// Writes _rawSMItems to an Excel file at the path GetExcelPath builds. That list holds the
        /// full unfiltered results, not the current page or the search hits. The write runs on a
        /// pool thread and is awaited inside the using block, so the generator is disposed only
        /// after it finishes. Errors are logged, not rethrown.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (ExcelGenerator excelGenerator = new ExcelGenerator())
                {
                    await Task.Run(() => excelGenerator.CreateExcelDocumentWithAttributes<SMItem>(_rawSMItems, GetExcelPath(fileName)));
                }
            }
            catch (Exception exception)
            {
                GoverananceConfig.Logger.LogException(exception);
            }
        }
    }
}
