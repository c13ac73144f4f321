/*
 * Backs a grid or dashboard card showing properties of SharePoint lists and libraries, with one
 * layout and query per ReportItemType. It has two entry paths: GenerateChartControl fills a
 * compact summary with fixed columns and starts loading in the background, and
 * GenerateControlsAsync sets up full view-all columns and loads every row. The Prepare methods and
 * FetchListsLibrariesData query the analytics services with the shared AuditFilter, wrap each row
 * in an SPListPropertyItem, and publish it through the Items collection view. In view-all mode
 * they also cache the raw rows in _spListProperties, which search, closing search and Excel export
 * read afterwards. The first PrepareViewFilters call also adds preset filters from a graph
 * drill-down or from the report type.
 */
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
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using SKViewModel = Cyrenex.SPMigrator.SKModels.ViewModel;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// View model for the list and library property reports, built on GridControlBase, which
    /// supplies Items, AuditFilter, the analytics services and the column and filter state used
    /// here.
    /// </summary>
    public class SPListPropertiesGridControlViewModel : GridControlBase
    {
        /// <summary>
        /// Backing field for IsCardView; it is set only in GenerateChartControl, for the hidden,
        /// empty-list and list-statistics cards.
        /// </summary>
        private bool isCardView;
        /// <summary>
        /// Last row set fetched for this report; SearchData, CloseSearch and ExportReportToExcel
        /// all read it, so whichever load ran last decides what they see.
        /// </summary>
        private List<SPListProperties> _spListProperties;

        /// <summary>
        /// Bindable flag for card layout; the setter raises change notification on every
        /// assignment, even when the value is the same.
        /// </summary>
        public bool IsCardView
        {
            get { return isCardView; }
            set
            {
                isCardView = value;
                NotifyOfPropertyChange(() => IsCardView);
            }
        }

        /// <summary>
        /// True until the first PrepareViewFilters call, so the preset Base Type and Hidden filters
        /// are added once per instance and not again on refresh or date change.
        /// </summary>
        private bool _isInIt = true;

        /// <summary>
        /// Used for dashboard cards and view-all grids that have a parent and an event aggregator;
        /// isViewAll picks which load path RefreshReport and DateFilterChanged take later.
        /// </summary>
        public SPListPropertiesGridControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType,
           ReportModule reportsModule, List<SMResource> smResources, Connection connection, bool isViewAll = false, bool showCardView = false) :
           base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
        }

        /// <summary>
        /// Base-only overload without a parent id or event aggregator; IsViewAll keeps its default
        /// here, so the summary path is taken unless the base sets it.
        /// </summary>
        public SPListPropertiesGridControlViewModel(GovernanceConfigPackage goverananceConfig, ReportItemType reportItemType,
          ReportModule reportsModule, List<SMResource> smResources, Connection connection) :
          base(goverananceConfig, reportItemType, reportsModule, smResources, connection)
        { }

        /// <summary>
        /// Opened from a chart drill-down: view-all is forced, and the clicked value and legend
        /// text are stored so the first PrepareViewFilters call turns them into preset filters.
        /// </summary>
        public SPListPropertiesGridControlViewModel(Guid parentId, GovernanceConfigPackage goverananceConfig, IEventAggregator eventAggregator, ReportItemType reportItemType,
         ReportModule reportsModule, List<SMResource> smResources, Connection connection, GraphContext graphContext, string filterText, string activityName) :
         base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection, graphContext)
        {
            IsViewAll = true;
            GraphContext = graphContext;
            ViewFilterText = filterText;
            ActivityText = activityName;
        }

        /// <summary>
        /// Summary path: sets the card title and starts the matching load without awaiting it, so
        /// this returns before any data arrives and IsBusy tracks the load instead.
        /// </summary>
        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                // The Prepare methods are async void, so each Task.Run here completes once the
                // method hits its first pending await; nothing observes the query's result through
                // the returned task.
                case ReportItemType.ListsAndLibraryStatistics:
                    Title = "All list and libraries and its statistics";
                    Task.Run(() => PrepareAllListLibraryAndStatistics());
                    break;

                case ReportItemType.EmptyListsAndLibrary:
                    Title = "Empty lists & libraries";
                    Task.Run(() => PrepareEmptyListLibraries());
                    break;

                case ReportItemType.ListsAndLibraryLastModified:
                    Title = "List/Libraries last modified";
                    Task.Run(PrepareModifiedLists);
                    break;

                case ReportItemType.ListLibraryNoActivities:
                    Title = "List/Libraries with no activities";
                    Task.Run(PrepareListLibraryByNoActivities);
                    break;

                case ReportItemType.DocumentsTopLibrarieswithHighestDocumentActivities:
                    Title = "Libraries with highest document activities";
                    Task.Run(() => PrepareLibrariesWithhighestDocumentActivities());
                    break;

                case ReportItemType.TopLibrariesWithHighestDocuments:
                    Title = "Top libraries with highest documents";
                    Task.Run(() => PrepareTopLibrariesWithHighestDocuments());
                    break;

                // Both unique-permission report types share the summary card and the same loader
                // in this path, though GenerateControlsAsync gives them different loaders.
                case ReportItemType.UniquePermissionsOnListLibrary:
                case ReportItemType.UniquePermissionsOnListLibraryItems:
                    Title = "List & Library with unique item permissions";
                    Task.Run(PrepareListLibWithUniquePermissions);
                    break;
                // Hidden lists card only sets title, card text and card layout; no data is loaded
                // for it in this path.
                case ReportItemType.HiddenListsAndLibraries:
                    {
                        var title = "Hidden lists & libraries";
                        Title = title;
                        CardButtonContent = title;
                        IsCardView = true;
                        break;
                    }
                // Empty lists card, like the hidden lists card, loads nothing here and only
                // switches on card layout.
                case ReportItemType.EmptyLists:
                    {
                        var title = "Empty lists";
                        CardButtonContent = title;
                        Title = title;
                        IsCardView = true;
                        break;
                    }
                // List statistics is the only card-view case that also starts a data load.
                case ReportItemType.ListStatistics:
                    {
                        var title = "List statistics";
                        CardButtonContent = title;
                        Title = title;
                        IsCardView = true;
                        Task.Run(PrepareAllListLibraryAndStatistics);
                        break;
                    }
                // Lists and Libraries share the all-lists loader here; in view-all mode
                // PrepareViewFilters narrows them by base type on the first load.
                case ReportItemType.Lists:
                    {
                        Title = "Lists";
                        Task.Run(PrepareAllListLibraryAndStatistics);
                        break;
                    }
                case ReportItemType.Libraries:
                    {
                        Title = "Libraries";
                        Task.Run(PrepareAllListLibraryAndStatistics);
                        break;
                    }

                // GraphContext must be set for custom widgets, as its Name becomes the title; the
                // third constructor sets it.
                case ReportItemType.CustomWidget:
                    {
                        Title = GraphContext.Name;
                        Task.Run(CustomWidgetReport);
                        break;
                    }
            }
        }

        /// <summary>
        /// View-all path: for each report type it sets the title, the header order list, and the
        /// selectable columns from ModelHelper, then awaits the load, so columns exist before
        /// PrepareViewFilters looks them up.
        /// </summary>
        public async override Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                case ReportItemType.TopListsAndLibrarieshighestItems:
                    Title = "Top List/Libraries with highest items";
                    // Each DataGridHeader pairs a header name with its display position; these
                    // names must match the column names ModelHelper returns and the strings
                    // GetSearchedItems checks.
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=1},

                        new SKViewModel.DataGridHeader(){Name="Items count",ColumnIndex=2},
                        new SKViewModel.DataGridHeader(){Name="Web Title",ColumnIndex=3},
                    };

                    // Set before FetchListsLibrariesData, because that method reads the selected
                    // columns and PrepareViewFilters looks up a column from this collection.
                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetListLibrariesHighestItemsColumns());
                    DateFilterVisibility = Visibility.Collapsed;
                    // FetchListsLibrariesData returns a Task, so this case really waits for the
                    // rows and the sort it applies.
                    await FetchListsLibrariesData();
                    break;

                case ReportItemType.TopListsAndLibrariesBySettings:
                    Title = "Top libraries by size";
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=1},

                        new SKViewModel.DataGridHeader(){Name="Total Size",ColumnIndex=2},
                        new SKViewModel.DataGridHeader(){Name="Web Title",ColumnIndex=3},
                    };

                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetListLibrariesBySizeColumns());
                    DateFilterVisibility = Visibility.Collapsed;
                    await FetchListsLibrariesData();

                    break;
                case ReportItemType.UniquePermissionsOnListLibrary:


                    Title = "List & Library with unique item permissions";
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=1},

                        new SKViewModel.DataGridHeader(){Name="Unique Item Count",ColumnIndex=2},
                        new SKViewModel.DataGridHeader(){Name="Items count",ColumnIndex=3},
                        new SKViewModel.DataGridHeader(){Name="Has Item with Unique Permissions",ColumnIndex=4},
                        new SKViewModel.DataGridHeader(){Name="Web Title",ColumnIndex=5},
                    };
                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetListLibWithUniquePermissionsColumns());
                    // PrepareListStatistics is async void, so this await ends once the query is
                    // pending, not when Items is filled.
                    await Task.Run(PrepareListStatistics);
                    break;
                case ReportItemType.UniquePermissionsOnListLibraryItems:
                    Title = "List & Library with unique permissions";
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=1},

                        new SKViewModel.DataGridHeader(){Name="Unique Item Count",ColumnIndex=2},
                        new SKViewModel.DataGridHeader(){Name="Items count",ColumnIndex=3},
                        new SKViewModel.DataGridHeader(){Name="Has Item with Unique Permissions",ColumnIndex=4},
                        new SKViewModel.DataGridHeader(){Name="Web Title",ColumnIndex=5},
                    };
                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetListLibrariesColumns(false));
                    // This report type loads through the unique-permissions query, unlike the
                    // sibling case above that loads list statistics.
                    await Task.Run(PrepareListLibWithUniquePermissions);

                    break;

                // The dashboard's lists, libraries and items cards, and its inactive lists and
                // libraries card (loaded on this thread, as the grid's view is bound here).
                case ReportItemType.AllListsFromSites:
                    Title = "Lists and libraries";
                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetListLibrariesColumns(false));
                    PrepareAllListLibraryAndStatistics();
                    break;
                case ReportItemType.InActiveListsLibraries:
                    Title = "Inactive lists and libraries";
                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetListLibrariesColumns(false));
                    PrepareListLibraryByNoActivities();
                    break;
                case ReportItemType.ListsAndLibraryStatistics:
                    Title = "All list and libraries and its statistics";
                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetListLibrariesColumns(false));
                    await Task.Run(() => PrepareAllListLibraryAndStatistics());
                    break;


                case ReportItemType.EmptyListsAndLibrary:
                    Title = "Empty lists & libraries";
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="Web Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=1},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=2},
                        new SKViewModel.DataGridHeader(){Name="Last Item Modified Date",ColumnIndex=3},
                    };
                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetEmptyListsColumns());
                    await Task.Run(() => PrepareEmptyListLibraries());
                    break;

                case ReportItemType.ListsAndLibraryLastModified:
                    // The title mentions seven days, but the date range actually used comes from
                    // AuditFilter and the date filter set in PrepareModifiedLists.
                    Title = "List/Libraries last modified 7 days ago";
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=1},

                        new SKViewModel.DataGridHeader(){Name="Last Item Modified Date",ColumnIndex=2},
                        new SKViewModel.DataGridHeader(){Name="Web Title",ColumnIndex=3},
                    };

                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetListLibrariesColumns(true));
                    await Task.Run(PrepareModifiedLists);
                    break;

                case ReportItemType.ListLibraryNoActivities:
                    Title = "List/Libraries with no activities";
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=1},
                        new SKViewModel.DataGridHeader(){Name="Web Title",ColumnIndex=2},
                    };

                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetListLibrariesColumns(false));
                    await Task.Run(PrepareListLibraryByNoActivities);
                    break;

                case ReportItemType.TopLibrariesWithHighestDocuments:
                    Title = "Top libraries with highest documents";
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=1},

                        new SKViewModel.DataGridHeader(){Name="Files Count",ColumnIndex=2},
                        new SKViewModel.DataGridHeader(){Name="Web Title",ColumnIndex=3},
                    };
                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetTopLibrariesWithHighestDocumentsColumns());
                    await Task.Run(() => PrepareTopLibrariesWithHighestDocuments());
                    break;

                case ReportItemType.HiddenListsAndLibraries:
                    Title = "Hidden lists & libraries";
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=1},

                        new SKViewModel.DataGridHeader(){Name="Last Item Modified Date",ColumnIndex=2},
                        new SKViewModel.DataGridHeader(){Name="Web Title",ColumnIndex=3},
                    };

                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetHiddenListsColumns());
                    await Task.Run(PrepareHiddenLists);
                    break;

                case ReportItemType.EmptyLists:
                    Title = "Empty lists";
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=1},

                        new SKViewModel.DataGridHeader(){Name="Last Item Modified Date",ColumnIndex=2},
                        new SKViewModel.DataGridHeader(){Name="Web Title",ColumnIndex=3},
                    };

                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetListLibrariesColumns(true));
                    await Task.Run(() => PrepareEmptyLists());
                    break;

                // ListStatistics, Lists and Libraries share one view-all setup; they differ only
                // in the preset filters PrepareViewFilters adds on the first load.
                case ReportItemType.ListStatistics:
                case ReportItemType.Lists:
                case ReportItemType.Libraries:
                    Title = "List statistics";
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=1},

                        new SKViewModel.DataGridHeader(){Name="Last Item Modified Date",ColumnIndex=2},
                        new SKViewModel.DataGridHeader(){Name="Web Title",ColumnIndex=3},
                    };
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetListLibrariesColumns(true));
                    await Task.Run(() => PrepareListStatistics());
                    break;

                // Templates and settings reports use FetchListsLibrariesData, which applies
                // sorting and grouping by report type once the rows are set.
                case ReportItemType.ListLibrariesByTemplates:
                    Title = "List/Libraries by templates";
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=1},

                        new SKViewModel.DataGridHeader(){Name="List Template",ColumnIndex=2},
                        new SKViewModel.DataGridHeader(){Name="Web Title",ColumnIndex=3},
                    };
                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetListLibrariesByTemplates());
                    DateFilterVisibility = Visibility.Collapsed;
                    await FetchListsLibrariesData();
                    break;

                case ReportItemType.ListsAndLibrariesBySettings:
                    Title = "Lists & Libraries by settings";
                    DataGridColumnOrders = new List<SKViewModel.DataGridHeader>()
                    {
                        new SKViewModel.DataGridHeader(){Name="List Title",ColumnIndex=0},
                        new SKViewModel.DataGridHeader(){Name="List Url",ColumnIndex=1},

                        new SKViewModel.DataGridHeader(){Name="Management of Content Types",ColumnIndex=2},
                        new SKViewModel.DataGridHeader(){Name="Version History",ColumnIndex=3},
                        new SKViewModel.DataGridHeader(){Name="Content Approval",ColumnIndex=4},


                        new SKViewModel.DataGridHeader(){Name="Has Item with Unique Permissions",ColumnIndex=5},
                    };

                    DataGridColumnNames = new BindableCollection<SKViewModel.DataGridHeader>(ModelHelper.GetLibrariesBySettings());
                    DateFilterVisibility = Visibility.Collapsed;
                    await FetchListsLibrariesData();
                    break;

                // Custom and basic widgets skip column setup here; CustomWidgetReport starts its
                // own column and filter setup.
                case ReportItemType.BasicLevel:
                case ReportItemType.CustomWidget:
                    {
                        Title = GraphContext.Name;
                        DateFilterVisibility = Visibility.Collapsed;
                        await CustomWidgetReport();
                        break;
                    }
            }
        }

        /// <summary>
        /// Fetches every list property row for the selected resources and stores it in
        /// _spListProperties before calling ExportReport, so the export reads fresh rows instead of
        /// what the grid showed.
        /// </summary>
        public async override Task StartExportingGraphData(AuditFilter auditFilter, string title = null)
        {
            try
            {
                this.GoverananceConfig.Logger.LogInfoMessage($"[StartExportingGraphData]:Started");
                IsBusy = true;
                AuditFilter = auditFilter;
                // A separate IListAnalytics instance is created and disposed for the export,
                // rather than the shared ListAnalytics that the grid loads use.
                using (var spPermisssionAnalytics = GoverananceConfig.GetInstance<IListAnalytics>())
                {
                    _spListProperties = await spPermisssionAnalytics.GetListProperties(SMResources, AuditFilter);
                }

                // ExportReport runs only if the fetch succeeded; any failure is logged, and IsBusy
                // is cleared in finally either way.
                await ExportReport(title);
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads all rows for the highest-items, by-size, by-template and by-settings reports, then
        /// adds sort and group descriptions keyed by property paths on SPListPropertyItem. Returns
        /// a Task, so callers can await the full load.
        /// </summary>
        private async Task FetchListsLibrariesData()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                // Limit is set to 0 on every view-all load, while summary loads for no-activity
                // and document-activity reports set it to 10.
                AuditFilter.Limit = 0;
                SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                PrepareViewFilters();

                var listProperties = await ListAnalytics.GetListProperties(SMResources, AuditFilter);
                if (listProperties != null)
                {
                    // Each row is wrapped in SPListPropertyItem, so grid bindings and the sort or
                    // group paths below start with SPListProperties.
                    Items = CollectionViewSource.GetDefaultView(listProperties.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                    HasItems = listProperties.Count > 0;
                }
                _spListProperties = listProperties;
                // Sorting and grouping are chosen after the rows are in place; for example, the
                // by-templates report groups on BaseTemplate and orders by WebTitle descending
                // inside each group.
                switch (ReportItemType)
                {
                    case ReportItemType.TopListsAndLibrarieshighestItems:
                        Items.SortDescriptions.Add(new SortDescription("SPListProperties.ItemCount", ListSortDirection.Descending));
                        break;
                    case ReportItemType.ListLibrariesByTemplates:
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.BaseTemplate"));
                        Items.SortDescriptions.Add(new SortDescription("SPListProperties.WebTitle", ListSortDirection.Descending));
                        break;
                    case ReportItemType.TopListsAndLibrariesBySettings:
                        Items.SortDescriptions.Add(new SortDescription("SPListProperties.TotalSize", ListSortDirection.Descending));
                        break;
                    case ReportItemType.ListsAndLibrariesBySettings:
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.WebTitle"));
                        Items.SortDescriptions.Add(new SortDescription("SPListProperties.TotalSize", ListSortDirection.Descending));
                        break;
                }
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads rows for a custom or basic widget; ListAnalytics is obtained on demand because
        /// this path can run before anything else has set it.
        /// </summary>
        private async Task CustomWidgetReport()
        {
            if (ListAnalytics == null)
                ListAnalytics = GoverananceConfig.GetInstance<IListAnalytics>();
            try
            {
                IsBusy = true;

                // Column and filter setup for the widget runs before the query, so the AuditFilter
                // used below already holds the widget's filters.
                InitCustomWidgetColumnsAndFilters();
                var sharingLinks = await ListAnalytics.GetListProperties(SMResources, AuditFilter);
                // The true argument is passed through to the base InitCustomWidgetItems along with
                // the wrapped rows.
                this.InitCustomWidgetItems(sharingLinks.Select(s => new SPListPropertyItem() { SPListProperties = s }).ToList(), true);

                _spListProperties = sharingLinks;
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads all list and library properties. In view-all mode the selected columns and preset
        /// filters come from the grid; otherwise a fixed 13-column set is used and the rows are not
        /// cached for search or export.
        /// </summary>
        public async void PrepareAllListLibraryAndStatistics()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                // The same branch appears in every Prepare method: view-all lifts the limit, reads
                // the user's column choice and applies preset filters once, while summary mode
                // picks its columns directly.
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    PrepareViewFilters();
                }
                else
                {
                    // Summary column names must match the header names ModelHelper produces for
                    // the column lookup to find them.
                    SelectedColumnNames = new List<string>()
                    {
                        "List Title",
                        "List Url",
                        "Items count",
                        "List Template",
                        "Last Item Modified Date",
                        "Has Unique Permissions",
                        "Has Item with Unique Permissions",
                        "Site Url",
                        "Site",
                        "Version History",
                        "Content Approval",
                        "Make New Folder",
                        "Management of Content Types"
                    };
                }

                // If the service returns null, Items and HasItems keep their earlier values.
                var users = await ListAnalytics.GetListProperties(SMResources, AuditFilter);

                if (users != null)
                {
                    Items = CollectionViewSource.GetDefaultView(users.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                    HasItems = users.Count > 0;
                }

                // Only view-all results are cached, since search, close-search and export are only
                // reachable from the full grid.
                if (IsViewAll)
                {
                    _spListProperties = users;
                }
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same flow as PrepareAllListLibraryAndStatistics, but it queries empty lists and
        /// libraries, and in view-all mode groups the grid by web title.
        /// </summary>
        public async void PrepareEmptyListLibraries()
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
                    SelectedColumnNames = new List<string>()
                    {
                        "List Title",
                        "List Url",
                        "Items count",
                        "List Template",
                        "Last Item Modified Date",
                        "Has Unique Permissions",
                        "Has Item with Unique Permissions",
                        "Site Url",
                        "Site",
                        "Version History",
                        "Content Approval",
                        "Make New Folder",
                        "Management of Content Types"
                    };
                }
                // Rows come from GetEmptyListProperties, and the filters and limit set above apply
                // to that query.
                var users = await ListAnalytics.GetEmptyListProperties(SMResources, AuditFilter);
                if (users != null)
                {
                    Items = CollectionViewSource.GetDefaultView(users.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                    HasItems = users.Count > 0;
                }

                // In view-all mode the rows are cached before grouping, so a search started right
                // after the load filters this set.
                if (IsViewAll)
                {
                    _spListProperties = users;
                    // The grouping change is sent to the application dispatcher because this
                    // method usually runs on a thread-pool thread via Task.Run while the view is
                    // bound to the grid; awaiting BeginInvoke makes IsBusy clear only after the
                    // group is added.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.WebTitle"));
                    }));
                }
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads lists by last item modification. Summary mode asks the service for descending
        /// LastItemModifiedDate order with five columns, and both modes filter on that date column
        /// and order the rows the same way locally.
        /// </summary>
        public async void PrepareModifiedLists()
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
                    // Only the summary query gets a server-side order; view-all relies on the
                    // local OrderByDescending below.
                    AuditFilter.Orders = new List<OrderBy>()
                    {
                        new OrderBy("LastItemModifiedDate",SortOrder.Descending)
                    };

                    SelectedColumnNames = new List<string>()
                    {
                        "List Title",
                        "List Url",
                        "Items count",
                        "List Template",
                        "Last Item Modified Date",
                    };
                }
                // The date filter label is appended and the filter column set on every call, so
                // the query filters by LastItemModifiedDate in both modes.
                AppendDateFilter("List/Libraries last modified");
                AuditFilter.DateFilterColumn = "LastItemModifiedDate";
                var users = await ListAnalytics.GetModifiedLists(SMResources, AuditFilter);
                if (users != null)
                {
                    // Ordered newest first before wrapping, e.g. rows modified on the 5th, 9th and
                    // 2nd show as 9th, 5th, 2nd.
                    Items = CollectionViewSource.GetDefaultView(users.OrderByDescending(s => s.LastItemModifiedDate).Select(s => new SPListPropertyItem() { SPListProperties = s }));
                    HasItems = users.Count > 0;
                }

                if (IsViewAll)
                {
                    _spListProperties = users;
                    // Grouping on the Date part of LastItemModifiedDate places lists modified at
                    // 09:00 and at 17:30 on the same day in one group.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.LastItemModifiedDate.Date"));
                    }));
                }
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads hidden lists and libraries with the common view-all or 13-column summary setup,
        /// and groups the full grid by web title.
        /// </summary>
        public async void PrepareHiddenLists()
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
                    SelectedColumnNames = new List<string>()
                    {
                        "List Title",
                        "List Url",
                        "Items count",
                        "List Template",
                        "Last Item Modified Date",
                        "Has Unique Permissions",
                        "Has Item with Unique Permissions",
                        "Site Url",
                        "Site",
                        "Version History",
                        "Content Approval",
                        "Make New Folder",
                        "Management of Content Types"
                    };
                }

                // HiddenListsAndLibraries uses this loader only from GenerateControlsAsync; the
                // summary card for it loads nothing.
                var users = await ListAnalytics.GetHiddenListProperties(SMResources, AuditFilter);
                if (users != null)
                {
                    Items = CollectionViewSource.GetDefaultView(users.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                    HasItems = users.Count > 0;
                }


                if (IsViewAll)
                {
                    _spListProperties = users;
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.WebTitle"));
                    }));
                }
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads lists with no recorded activity; summary mode caps the query at 10 rows and shows
        /// a Created column, and the full grid is grouped by list title.
        /// </summary>
        public async void PrepareListLibraryByNoActivities()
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
                    // The 10-row cap applies only to the summary card; view-all sets Limit to 0
                    // above.
                    AuditFilter.Limit = 10;
                    SelectedColumnNames = new List<string>()
                    {
                        "List Title",
                        "List Url",
                        "Items count",
                        "List Template",
                        "Created"
                    };
                }
                var users = await ListAnalytics.GetListsWithNoActivities(SMResources, AuditFilter);
                if (users != null)
                {
                    Items = CollectionViewSource.GetDefaultView(users.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                    HasItems = users.Count > 0;
                }
                if (IsViewAll)
                {
                    _spListProperties = users;
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.ListTitle"));
                    }));
                }
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the libraries with the most document activity from DocumentsAnalytics; each result
        /// pairs a list with its activity count, shown through SPListPropertyItem.Count. This
        /// method leaves _spListProperties as it was.
        /// </summary>
        public async void PrepareLibrariesWithhighestDocumentActivities()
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
                    AuditFilter.Limit = 10;
                    SelectedColumnNames = new List<string>()
                    {
                        "List Title",
                        "Activities count"
                    };
                }

                // The result is a container whose ActivityCounts entries each carry a Property and
                // a Count.
                var users = await DocumentsAnalytics.GetTopLibrarieswithHihestDocumentActivities(SMResources, AuditFilter);
                if (users != null)
                {
                    // The count travels on the wrapper item instead of on SPListProperties, which
                    // is why the summary columns include "Activities count".
                    Items = CollectionViewSource.GetDefaultView(users.ActivityCounts.Select(s => new SPListPropertyItem() { SPListProperties = s.Property, Count = s.Count }));
                    HasItems = users.ActivityCounts.Count > 0;
                }
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads libraries ranked by document count; view-all caches the rows and sorts them by
        /// TotalFileCount descending.
        /// </summary>
        public async void PrepareTopLibrariesWithHighestDocuments()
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
                    SelectedColumnNames = new List<string>()
                    {
                        "List Title",
                        "List Url",
                        "Files Count"
                    };
                }

                // DocumentsAnalytics supplies this report, not ListAnalytics.
                List<SPListProperties> users = await DocumentsAnalytics.GetTopLibrariesWithHighestDocuments(SMResources, AuditFilter);
                if (users != null)
                {
                    Items = CollectionViewSource.GetDefaultView(users.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                    HasItems = users.Count > 0;
                }
                if (IsViewAll)
                {
                    _spListProperties = users;
                    // Sorting rather than grouping here: a library with 900 files is listed above
                    // one with 40.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Items.SortDescriptions.Add(new SortDescription("SPListProperties.TotalFileCount", ListSortDirection.Descending));
                    }));
                }
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads lists with uniquely permissioned items. Summary mode shows a total and two
        /// columns; view-all caches the underlying list rows and sorts by the per-list unique item
        /// count.
        /// </summary>
        public async void PrepareListLibWithUniquePermissions()
        {
            try
            {
                // The date filter is hidden for this report, as permissions are not filtered by
                // date here.
                DateFilterVisibility = Visibility.Collapsed;
                IsBusy = true;
                FillAuditFilterDate();
                // The limit, columns and view filters are set before the query, as in the other
                // Prepare methods.
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                    PrepareViewFilters();
                }
                // This query also takes the Connection, unlike the other ListAnalytics calls in
                // this class.
                var sharingLinks = await ListAnalytics.GetListLibrariesByUniqueItems(Connection, SMResources, AuditFilter);
                // Summary columns are set after the query, which is possible because the summary
                // branch above sets no filters that the query would need.
                if (!IsViewAll)
                {
                    TotalCountVisibility = Visibility.Visible;
                    TotalCountMessage = "Top List/Libraies with unique item permissions";
                    // The total is formatted with grouping separators in a fixed en-US culture, so
                    // 12345 shows as "12,345" whatever the machine's locale.
                    TotalCount = sharingLinks.TotalCount.ToString("N0", new System.Globalization.CultureInfo("en-US"));
                    SelectedColumnNames = new List<string>()
                    {
                        "List Title",
                        "Unique Item Count"
                    };
                }

                if (sharingLinks != null)
                {
                    Items = CollectionViewSource.GetDefaultView(sharingLinks.ActivityCounts.Select(s => new SPListPropertyItem() { SPListProperties = s.Property, Count = s.Count }));
                    HasItems = sharingLinks.ActivityCounts.Count > 0;
                }


                if (IsViewAll)
                {
                    // Only the list properties are cached, without their counts, so search and
                    // export work on the same row type as the other reports.
                    _spListProperties = new List<SPListProperties>(sharingLinks.ActivityCounts.Select(s => s.Property));
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Sorting by the wrapper's Count puts the list with the most uniquely
                        // permissioned items first.
                        Items.SortDescriptions.Add(new SortDescription("Count", ListSortDirection.Descending));
                    }));
                }
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads empty lists for the view-all grid, grouped by web title; selected columns always
        /// come from the grid and HasItems is set only in view-all mode.
        /// </summary>
        public async void PrepareEmptyLists()
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    PrepareViewFilters();
                }
                // This runs in both modes, unlike most Prepare methods, which use a fixed list in
                // summary mode.
                SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                var sharingLinks = await ListAnalytics.GetEmptyListProperties(SMResources, AuditFilter);
                Items = CollectionViewSource.GetDefaultView(sharingLinks.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                // The cache is a new list copied from the result, so later changes to the
                // service's list do not reach it.
                if (IsViewAll)
                {
                    _spListProperties = new List<SPListProperties>(sharingLinks);
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.WebTitle"));
                    }));
                    HasItems = sharingLinks.Count > 0;
                }
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads list statistics for the ListStatistics, Lists, Libraries and unique-permission
        /// view-all grids; rows are grouped by web title and sorted by total unique items
        /// descending inside each group.
        /// </summary>
        public async void PrepareListStatistics()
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
                var sharingLinks = await ListAnalytics.GetListProperties(SMResources, AuditFilter);
                Items = CollectionViewSource.GetDefaultView(sharingLinks.Select(s => new SPListPropertyItem() { SPListProperties = s }));

                if (IsViewAll)
                {
                    _spListProperties = new List<SPListProperties>(sharingLinks);
                    // Group and sort are added in one dispatcher call so the grid regroups and
                    // resorts once.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.WebTitle"));
                        Items.SortDescriptions.Add(new SortDescription("SPListProperties.TotalUniqueItems", ListSortDirection.Descending));
                    }));
                    HasItems = sharingLinks.Count > 0;
                }
            }
            catch (Exception ex)
            {
                this.GoverananceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Leaves search mode and rebuilds the grid from the cached _spListProperties with grouping
        /// for the report type, without querying the service again.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            // Restores the page index saved in the base class before searching began.
            GridSettings.PageIndex = _tempPageIndex;

            // Short pause before the grid is rebuilt while IsBusy is set.
            await Task.Delay(600);

            // Report types missing here, such as document activities or custom widgets, keep the
            // current Items; only HasItems and IsBusy change.
            switch (ReportItemType)
            {

                case ReportItemType.UniquePermissionsOnListLibrary:
                case ReportItemType.TopListsAndLibrarieshighestItems:
                case ReportItemType.TopListsAndLibrariesBySettings:
                case ReportItemType.ListsAndLibrariesBySettings:
                case ReportItemType.ListsAndLibraryStatistics:
                case ReportItemType.EmptyListsAndLibrary:
                case ReportItemType.ListsAndLibraryLastModified:
                case ReportItemType.UniquePermissionsOnListLibraryItems:
                case ReportItemType.HiddenListsAndLibraries:
                case ReportItemType.ListStatistics:
                case ReportItemType.EmptyLists:
                case ReportItemType.Lists:
                case ReportItemType.Libraries:
                    Items = CollectionViewSource.GetDefaultView(_spListProperties.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.WebTitle"));
                    break;

                case ReportItemType.TopLibrariesWithHighestDocuments:
                    Items = CollectionViewSource.GetDefaultView(_spListProperties.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.TotalFileCount"));
                    break;
                case ReportItemType.ListLibraryNoActivities:
                    Items = CollectionViewSource.GetDefaultView(_spListProperties.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.ListTitle"));
                    break;
                case ReportItemType.ListLibrariesByTemplates:
                    Items = CollectionViewSource.GetDefaultView(_spListProperties.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.BaseTemplate"));
                    break;
            }
            // HasItems follows the cache size, e.g. 0 cached rows leaves the grid marked empty.
            HasItems = _spListProperties.Count > 0;
            IsBusy = false;
        }

        /// <summary>
        /// Builds preset filters from drill-down text or from the report type, and appends them to
        /// both AuditFilter.ViewFilters (sent with the query) and ViewFilters (shown in the UI).
        /// Existing filters are kept, and the drill-down text is cleared afterwards so it applies
        /// once.
        /// </summary>
        private void PrepareViewFilters()
        {
            var presetFilters = new List<ViewFilter>();
            if (!string.IsNullOrEmpty(ViewFilterText))
            {
                // Widget drill-downs filter on the graph's X axis column using the clicked value,
                // plus a second filter on the selected legend when one exists.
                if (ReportItemType == ReportItemType.CustomWidget || ReportItemType == ReportItemType.BasicLevel)
                {
                    presetFilters.Add(CreateFilter(ViewFilterText, GraphContext.XName, GetSelectedColumn(GraphContext.XName)?.ControlType));
                    // A legend of "--NA--" or an empty one adds no second filter.
                    if (!string.IsNullOrEmpty(GraphContext.SelectedLegend) && GraphContext.SelectedLegend != "--NA--")
                        presetFilters.Add(CreateFilter(ActivityText, GraphContext.SelectedLegend));
                }
                else
                {
                    // Other reports filter one fixed column per report type, chosen by
                    // GetDataGridColumn; for example, a drill-down on the by-templates report
                    // filters "List Template".
                    var selectedColumn = GetSelectedColumn(GetDataGridColumn());
                    var viewFilter = new ViewFilter()
                    {
                        SelectedColumn = selectedColumn,
                    };
                    // Template filters need an enum value, so the drill-down text is turned back
                    // into a ListTemplateType from its description; any other column takes the
                    // text as a plain custom value.
                    if (selectedColumn.Name == "List Template")
                    {
                        viewFilter.ListTemplateType = ViewFilterText.GetEnumFromDescription<ListTemplateType>();
                        viewFilter.EnumType = ModelHelper.GetViewFilterEnumAsString(selectedColumn.Name);
                    }
                    else
                    {
                        viewFilter.CustomValue = ViewFilterText;
                    }
                    presetFilters = new List<ViewFilter>() { viewFilter };
                }
            }
            else
            {
                // Base type presets are added only on the first call and only with no drill-down
                // text, so a Lists grid starts limited to lists and a Libraries grid to document
                // libraries.
                if (_isInIt)
                {
                    if (ReportItemType == ReportItemType.Lists)
                    {
                        // The Base Type header is marked selected before the filter that uses it
                        // is built.
                        DataGridColumnNames.FirstOrDefault(s => s.Name == "Base Type").IsSelected = true;

                        var list = new ViewFilter()
                        {
                            EnumType = "BaseType",
                            BaseType = BaseType.LIST,
                            SelectedColumn = GetSelectedColumn("Base Type"),
                        };
                        presetFilters = new List<ViewFilter>() { list };
                    }
                    else if (ReportItemType == ReportItemType.Libraries)
                    {
                        DataGridColumnNames.FirstOrDefault(s => s.Name == "Base Type").IsSelected = true;

                        var library = new ViewFilter()
                        {
                            EnumType = "BaseType",
                            BaseType = BaseType.DOCUMENT_LIBRARY,
                            SelectedColumn = GetSelectedColumn("Base Type"),
                        };
                        presetFilters = new List<ViewFilter>() { library };
                    }
                }
            }

            // On the first call ListStatistics, Lists and Libraries also get a Hidden equals "No"
            // filter; for Lists with no drill-down text that makes two presets, base type and
            // hidden.
            if (_isInIt)
            {
                if (ReportItemType == ReportItemType.ListStatistics || ReportItemType == ReportItemType.Lists || ReportItemType == ReportItemType.Libraries)
                {
                    DataGridColumnNames.FirstOrDefault(s => s.Name == "Hidden").IsSelected = true;
                    presetFilters.Add(CreateFilter("No", "Hidden", GetSelectedColumn("Hidden")?.ControlType));
                }
            }

            // Both filter collections are created on first use, then each preset is added to both
            // so the query and the filter UI match.
            if (presetFilters.Count > 0)
            {
                if (AuditFilter.ViewFilters == null)
                    AuditFilter.ViewFilters = new List<ViewFilter>();

                if (ViewFilters == null)
                    ViewFilters = new BindableCollection<GovernanceViewFilter>();

                foreach (var presetFilter in presetFilters)
                {
                    AuditFilter.ViewFilters.Add(presetFilter);
                    ViewFilters.Add(PrepareGovernanceViewFilter(presetFilter));
                }

                // Clearing both texts means a later refresh on this instance does not build the
                // drill-down filters again.
                ViewFilterText = ActivityText = string.Empty;
                IsFilterApplied = ViewFilters.Count > 0;
            }
            // Cleared on every call, including calls that added no filters, so presets from report
            // type come only from the first load.
            _isInIt = false;
        }

        /// <summary>
        /// Gives the column that drill-down text filters for each non-widget report; unlisted types
        /// get an empty name.
        /// </summary>
        private string GetDataGridColumn()
        {
            switch (ReportItemType)
            {
                case ReportItemType.ListLibrariesByTemplates:
                    return "List Template";
                case ReportItemType.DocumentsTopLibrarieswithHighestDocumentActivities:
                case ReportItemType.ListsAndLibrariesBySettings:
                case ReportItemType.ListsAndLibraryStatistics:
                case ReportItemType.EmptyListsAndLibrary:
                case ReportItemType.UniquePermissionsOnListLibrary:
                case ReportItemType.ListsAndLibraryLastModified:
                case ReportItemType.ListLibraryNoActivities:
                case ReportItemType.UniquePermissionsOnListLibraryItems:
                case ReportItemType.TopLibrariesWithHighestDocuments:
                case ReportItemType.HiddenListsAndLibraries:
                case ReportItemType.EmptyLists:
                case ReportItemType.ListStatistics:
                case ReportItemType.Lists:
                case ReportItemType.Libraries:
                    return "Web Title";
                case ReportItemType.TopListsAndLibrarieshighestItems:
                case ReportItemType.TopListsAndLibrariesBySettings:
                    return "List Title";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Filters the cached rows when Enter is pressed in the search box of a view-all grid, then
        /// rebuilds Items with the report's grouping; blank text and other keys change nothing.
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            if (IsViewAll)
            {
                try
                {
                    // IsBusy is cleared in finally for every key, even when no search ran.
                    if (Key.Return == e.Key)
                    {
                        if (!string.IsNullOrWhiteSpace(SearchText))
                        {
                            switch (ReportItemType)
                            {
                                case ReportItemType.UniquePermissionsOnListLibrary:
                                case ReportItemType.TopListsAndLibrarieshighestItems:
                                case ReportItemType.TopListsAndLibrariesBySettings:
                                case ReportItemType.ListsAndLibrariesBySettings:
                                case ReportItemType.ListsAndLibraryStatistics:
                                case ReportItemType.EmptyListsAndLibrary:
                                case ReportItemType.ListsAndLibraryLastModified:
                                case ReportItemType.UniquePermissionsOnListLibraryItems:
                                case ReportItemType.TopLibrariesWithHighestDocuments:
                                case ReportItemType.HiddenListsAndLibraries:
                                case ReportItemType.ListStatistics:
                                case ReportItemType.EmptyLists:
                                case ReportItemType.Lists:
                                case ReportItemType.Libraries:
                                    var items = await GetSearchedItems();
                                    Items = CollectionViewSource.GetDefaultView(items.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.WebTitle"));
                                    HasItems = items.Count > 0;
                                    break;
                                case ReportItemType.ListLibraryNoActivities:
                                    var inactiveLists = await GetSearchedItems();
                                    Items = CollectionViewSource.GetDefaultView(inactiveLists.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.ListTitle"));
                                    HasItems = inactiveLists.Count > 0;
                                    break;
                                case ReportItemType.ListLibrariesByTemplates:
                                    var data = await GetSearchedItems();
                                    Items = CollectionViewSource.GetDefaultView(data.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.BaseTemplate"));
                                    HasItems = data.Count > 0;
                                    break;
                                // Document-activity rows go through the same text match, but the
                                // cache for this report holds whatever rows were last stored, as
                                // its loader does not set _spListProperties.
                                case ReportItemType.DocumentsTopLibrarieswithHighestDocumentActivities:
                                    var topLibraries = await GetSearchedItems();
                                    Items = CollectionViewSource.GetDefaultView(topLibraries.Select(s => new SPListPropertyItem() { SPListProperties = s }));
                                    Items.GroupDescriptions.Add(new PropertyGroupDescription("SPListProperties.WebTitle"));
                                    HasItems = topLibraries.Count > 0;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.GoverananceConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Runs the match on a thread-pool thread and returns a new list, so the cache itself is
        /// never changed by a search.
        /// </summary>
        private async Task<List<SPListProperties>> GetSearchedItems()
        {
            return await Task.Run(() =>
            {
                return new List<SPListProperties>(_spListProperties.Where(item =>
                {
                    // A row matches when any column that IsColumAvailable accepts contains the
                    // search text, ignoring case; values are compared by their string form, so
                    // ItemCount 1250 matches "25" and a Site match uses WebTitle, like Web Title
                    // does.
                    return (IsColumAvailable("Web Title") && item.WebTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("List Template") && item.BaseTemplate.GetEnumDescription().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("List Title") && item.ListTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("List Url") && item.ListUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Site") && item.WebTitle.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Items count") && item.ItemCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Last Item Modified Date") && item.LastItemModifiedDate.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Has Unique Permissions") && item.HasUniqueRoleAssignments.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Has Item with Unique Permissions") && item.HasUniqueScopes.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Created") && (item as SPO365List).Created.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Description") && item.Description.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Version History") && item.EnableVersioning.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Content Approval") && item.EnableModeration.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Make New Folder") && item.EnableFolderCreation.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Management of Content Types") && item.ContentTypesEnabled.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Last Modified") && item.LastModified.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Last Item Deleted Date") && item.LastItemDeletedDate.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Files Count") && item.TotalFileCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Total Size") && item.TotalSize.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Total Folders Count") && item.TotalFolderCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Base Type") && item.BaseType.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Attachments") && item.EnableAttachments.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Major and Minor Versions") && item.EnableMinorVersions.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Draft Item Security") && item.DraftVersionVisibility.GetEnumDescription().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Hidden") && BooleanToYesNoText(item.Hidden).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Is Application List") && BooleanToYesNoText(item.IsApplicationList).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Major With Minor Versions Limit") && (item as SPO365List).MajorWithMinorVersionsLimit.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Major Version Limit") && (item as SPO365List).MajorVersionLimit.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             (IsColumAvailable("Is Catalog") && BooleanToYesNoText(item.IsCatalog).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                             false;
                }));

            });
        }

        /// <summary>
        /// Writes the cached rows to an Excel file at the path GetExcelPath builds from fileName;
        /// errors are logged.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (var excelGenerator = new ExcelGenerator())
                {
                    // The workbook is written on a thread-pool thread, and the generator is
                    // disposed after the write finishes.
                    await Task.Run(() => excelGenerator.CreateExcelDocumentWithAttributes(_spListProperties, GetExcelPath(fileName)));
                }
            }
            catch (Exception e)
            {
                this.GoverananceConfig.Logger.LogException(e, "");
            }
        }

        /// <summary>
        /// Clears any active search, then reloads through the same path the control was built with:
        /// view-all or summary.
        /// </summary>
        public async override void RefreshReport()
        {
            // Search text is cleared first so the reloaded rows are not mixed with an old search
            // state.
            if (!string.IsNullOrEmpty(this.SearchText))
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
        /// Reloads when the date range changes unless IsLoadedManually is set, choosing the
        /// view-all or summary path as RefreshReport does.
        /// </summary>
        public async void DateFilterChanged()
        {
            if (!IsLoadedManually)
            {
                if (IsViewAll)
                    await GenerateControlsAsync();
                else
                    GenerateChartControl(ReportItemType);
            }
        }

        /// <summary>
        /// Asks the base to publish a view-all request tagged with the SharePoint list chart type.
        /// </summary>
        public void ViewAll()
        {

            PublishViewAllMessage(ChartControlType.SPLIST);
        }

    }
}
