/*
 * Backs the user statistics and external-user report cards and their view-all grids.
 * GenerateChartControl only sets the card title and loads nothing. GenerateControlsAsync sets the
 * headers and calls PreapreUserStatisticsAsync, passing true for the external-user report. That
 * method loads rows only in view-all mode and caches them in _rawUserStatistics. SearchData
 * filters that list, CloseSearch restores it and ExportReportToExcel writes it. RefreshReport
 * chooses between the two paths from IsViewAll.
 */
#pragma warning disable CS8618
using Caliburn.Micro;
using MahApps.Metro.Controls;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    /// <summary>
    /// Interaction logic for UserStatisticsGridControlView.xaml
    /// </summary>
    public partial class UserStatisticsGridControlView : UserControl
    {
        public UserStatisticsGridControlView()
        {
            InitializeComponent();
        }
    }

    public class UserStatisticsGridControlViewModel : GridControlBase
    {
        #region Variables

        /// <summary>
        /// Null until a view-all load returns data; CloseSearch checks for that, and search and
        /// export read the list directly.
        /// </summary>
        private List<UserStatistics> _rawUserStatistics;

        #endregion

        #region Constructors

        public UserStatisticsGridControlViewModel(Guid parentId,
            GovernanceConfigPackage goverananceConfig,
            IEventAggregator eventAggregator,
            ReportItemType reportItemType,
            ReportModule reportsModule,
            List<SKModels.SecurityManager.SMResource> smResources,
            SPMigrator.Helper.Common.Connection connection,
            bool isViewAll = false)
            : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewAll;
        }

        #endregion

        #region Methods

        /// <summary>
        /// In card mode only the title and button text change; no data is fetched.
        /// </summary>
        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.UserStatistics:
                    CardButtonContent = Title = "User statistics";
                    break;
                case ReportItemType.ShareByEmailGuestUsers:
                    CardButtonContent = Title = "External users";
                    break;
            }
        }

        public override async Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                // Both report types share the same columns and header source and differ only in
                // the title and the external-users flag.
                case ReportItemType.UserStatistics:
                    CardButtonContent = Title = "User statistics";
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader(){Name = "Name",ColumnIndex = 0 },
                        new DataGridHeader(){Name = "Email",ColumnIndex = 1 },
                        new DataGridHeader(){Name = "Site Collection Url",ColumnIndex = 2 },
                        new DataGridHeader(){Name = "Is Orphan",ColumnIndex = 3 },
                        new DataGridHeader(){Name = "Is Site Admin",ColumnIndex = 4 }
                    };
                    DataGridColumnNames = new Caliburn.Micro.BindableCollection<DataGridHeader>(ModelHelper.GetUserStatisticsDataGridHeader());
                    await Task.Run(() => PreapreUserStatisticsAsync());
                    break;
                case ReportItemType.ShareByEmailGuestUsers:
                    CardButtonContent = Title = "External users";
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader(){Name = "Name",ColumnIndex = 0 },
                        new DataGridHeader(){Name = "Email",ColumnIndex = 1},
                        new DataGridHeader(){Name = "Site Collection Url",ColumnIndex = 2 },
                        new DataGridHeader(){Name = "Is Orphan",ColumnIndex = 3 },
                        new DataGridHeader(){Name = "Is Site Admin",ColumnIndex = 4 },
                    };
                    DataGridColumnNames = new Caliburn.Micro.BindableCollection<DataGridHeader>(ModelHelper.GetUserStatisticsDataGridHeader());
                    await Task.Run(() => PreapreUserStatisticsAsync(true));
                    break;
            }
        }

        /// <summary>
        /// Fetches only in view-all mode; in card mode this just toggles IsBusy. The flag selects
        /// GetExternalUsers instead of GetUserStatistics, and both receive the same AuditFilter.
        /// </summary>
        public async void PreapreUserStatisticsAsync(bool isOnlyExternalUsers = false)
        {
            try
            {
                IsBusy = true;
                FillAuditFilterDate();
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    // Sets the limit to 0 and clears any text filters before the fetch.
                    PrepareViewFilters();
                    if (isOnlyExternalUsers)
                        _rawUserStatistics = await UserAnalytics.GetExternalUsers(Connection, SMResources, AuditFilter);
                    else
                        _rawUserStatistics = await UserAnalytics.GetUserStatistics(Connection, SMResources, AuditFilter);
                    // A null result leaves the previous Items and HasItems in place.
                    if (_rawUserStatistics != null)
                    {
                        // The view is built on the UI dispatcher, since this method runs on a
                        // worker thread.
                        await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SelectedColumnNames = new List<string>(GetSelectedColumnNames());

                            Items = CollectionViewSource.GetDefaultView(_rawUserStatistics);
                            // Rows are grouped by user name only when more than one SMResource was
                            // queried; with a single resource the list is only sorted.
                            if (SMResources.Count > 1)
                                Items.GroupDescriptions.Add(new PropertyGroupDescription("User.Name"));
                            Items.SortDescriptions.Add(new SortDescription("User.Name", ListSortDirection.Ascending));
                            HasItems = _rawUserStatistics.Count > 0;
                        }));
                    }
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
        /// When either filter text is non-empty, both are cleared and IsFilterApplied is set; when
        /// both are already empty, nothing changes.
        /// </summary>
        private void PrepareViewFilters()
        {
            if (!string.IsNullOrEmpty(ViewFilterText) || !string.IsNullOrEmpty(ActivityText))
            {
                ViewFilterText = ActivityText = string.Empty;
                IsFilterApplied = true;
            }
        }

        #region Search Methods

        /// <summary>
        /// Close the searching
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            SearchText = null;
            // Returns to the page that was shown before the search started.
            GridSettings.PageIndex = _tempPageIndex;
            await Task.Delay(600);
            // Without a prior view-all load there is nothing to restore, and Items is left as it
            // is.
            if (_rawUserStatistics != null)
            {
                Items = CollectionViewSource.GetDefaultView(_rawUserStatistics);
                HasItems = _rawUserStatistics.Count > 0;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Search the Files or Items
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            if (IsViewAll)
            {
                try
                {
                    // Runs only on Enter with non-blank search text.
                    if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        // A row matches when any column that is currently shown contains the text,
                        // ignoring case. "Is Site Admin" and "Is Orphan" are matched against the
                        // text from BooleanToYesNoText rather than the raw bool. For example,
                        // "contoso" with "Email" shown matches a user whose Email contains
                        // "Contoso".
                        var results = await Task.Run(() => new List<UserStatistics>(
                                    _rawUserStatistics.Where(item =>
                                    (IsColumAvailable("Name") && (!string.IsNullOrEmpty(item.User?.Name) && (item.User.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)))) ||
                                    (IsColumAvailable("Email") && (!string.IsNullOrEmpty(item.User?.Email) && (item.User.Email.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)))) ||
                                    (IsColumAvailable("Name") && (!string.IsNullOrEmpty(item.User?.Name) && (item.User.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)))) ||
                                    (IsColumAvailable("Login Name") && (!string.IsNullOrEmpty(item.User?.LoginName) && (item.User.LoginName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)))) ||
                                    (IsColumAvailable("Last Activity") && item.LastActivity.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                    (IsColumAvailable("Is External User") && item.User.IsShareByEmailGuestUser.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                    (IsColumAvailable("Guest") && item.User.IsShareByEmailGuestUser.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                    (IsColumAvailable("Id") && item.User != null && item.User.Id.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                    (IsColumAvailable("Groups Count") && item.GroupsCount.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                    (IsColumAvailable("Is Site Admin") && item.User != null && BooleanToYesNoText(item.User.IsSiteAdmin).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                    (IsColumAvailable("Is Orphan") && item.User != null && BooleanToYesNoText(item.User.IsOrphan).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                    (IsColumAvailable("Site Collection Url") && (!string.IsNullOrEmpty(item.User?.SiteCollectionUrl) && item.User.SiteCollectionUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))))));
                        // Search results get a fresh view without the user-name grouping or
                        // sorting applied at load time.
                        Items = CollectionViewSource.GetDefaultView(results);
                        HasItems = results.Count > 0;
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

        #endregion

        #region OverRiding Methods

        /// <summary>
        /// CommandName : RefreshClicked
        /// Parameters : None
        /// </summary>
        public override async void RefreshReport()
        {
            // Clears any active search before reloading, so the refreshed rows are not shown as
            // search results.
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
                GenerateChartControl(ReportItemType);
        }

        #endregion

        #region Control (Combo, DataPicker) Events

        /// <summary>
        /// CommandName : DateFilterChanged
        /// Parameters : None
        /// </summary>
        public void DateFilterChanged()
        {
            // Unless the control is loaded manually, this only resets the card titles, because
            // GenerateChartControl fetches nothing.
            if (!IsLoadedManually)
                GenerateChartControl(ReportItemType);
        }

        #endregion

        #region Hyperlinks Clicked Events

        /// <summary>
        /// ViewAll
        /// </summary>
        public void ViewAll()
        {
            // Asks the host to open this report as a view-all chart grid.
            PublishViewAllMessage(ChartControlType.ChartGrid);
        }


        #endregion

        #region Excel Builder

        /// <summary>
        /// Exports the whole cached list rather than the filtered view; the SMUser type is passed
        /// along to the generator. Failures are only logged.
        /// </summary>
        public override async Task ExportReportToExcel(string fileName)
        {
            try
            {
                using (var excelGenerator = new Services.Common.ExcelGenerator())
                {
                    var result = await Task.Run(() =>
                       excelGenerator.CreateExcelDocumentWithAttributes<UserStatistics>(_rawUserStatistics, GetExcelPath(fileName), typeof(SKModels.SecurityManager.SMUser)));
                }
            }
            catch (Exception e)
            {
                GoverananceConfig.Logger.LogException(e);
            }
        }

        #endregion

        #endregion 
    }
}
