/*
 * Backs a report card and its view-all grid that list users with their highest privilege.
 * GenerateChartControl (card) and GenerateControlsAsync (view-all grid) set the title and hide the
 * date filter, then run PrepareUsersWithHighestPrivilages on a worker thread. That method loads
 * the rows through UserAnalytics into a collection view; in view-all mode it also keeps them in
 * _userPrevileges. SearchData, CloseSearch and ExportReportToExcel all read that cached list.
 * RefreshReport and DateFilterChanged choose the card path or the grid path from IsViewAll.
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
    /// Interaction logic for UserPrevilegesGridChartControlView.xaml
    /// </summary>
    public partial class UserPrevilegesGridChartControlView : UserControl
    {
        public UserPrevilegesGridChartControlView()
        {
            InitializeComponent();
        }
    }

    public class UserPrevilegesGridChartControlViewModel : GridControlBase
    {
        #region Variables

        /// <summary>
        /// True only while ViewAll publishes its message, so that a DateFilterChanged raised during
        /// that publish does not reload the report.
        /// </summary>
        private bool isViewAllClicked;
        /// <summary>
        /// Rows from the last view-all load; it is not assigned in card mode, yet search,
        /// close-search and export all read it.
        /// </summary>
        private List<UserPrevileges> _userPrevileges;

        #endregion

        #region Constructors

        /// <summary>
        /// isViewall picks the full grid over the summary card; every other argument goes to
        /// GridControlBase unchanged.
        /// </summary>
        public UserPrevilegesGridChartControlViewModel(Guid parentId,
            GovernanceConfigPackage goverananceConfig,
            IEventAggregator eventAggregator,
            ReportItemType reportItemType,
            ReportModule reportsModule,
            List<SKModels.SecurityManager.SMResource> smResources,
            SPMigrator.Helper.Common.Connection connection,
            bool isViewall = false)
            : base(parentId, goverananceConfig, eventAggregator, reportItemType, reportsModule, smResources, connection)
        {
            IsViewAll = isViewall;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only TopUsersWithHighestPrevilege is handled; any other type leaves the control
        /// untouched. The load is started with Task.Run and not awaited, so this returns before the
        /// rows arrive.
        /// </summary>
        public override void GenerateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.TopUsersWithHighestPrevilege:
                    Title = "User with highest privileges";
                    DateFilterVisibility = Visibility.Collapsed;
                    Task.Run(() => PrepareUsersWithHighestPrivilages());
                    break;
            }
        }

        /// <summary>
        /// Column orders and header names are set before loading, because
        /// PrepareUsersWithHighestPrivilages renames the "Site Name" header inside
        /// DataGridColumnNames.
        /// </summary>
        public override async Task GenerateControlsAsync()
        {
            switch (ReportItemType)
            {
                case ReportItemType.TopUsersWithHighestPrevilege:
                    Title = "User with highest privileges";
                    DateFilterVisibility = Visibility.Collapsed;
                    DataGridColumnOrders = new List<DataGridHeader>()
                    {
                        new DataGridHeader(){Name = "Name",ColumnIndex = 0 },
                        new DataGridHeader(){Name = "Site Name",ColumnIndex = 1 },
                        new DataGridHeader(){Name = "Is Site Admin",ColumnIndex = 2 }
                    };
                    DataGridColumnNames = new Caliburn.Micro.BindableCollection<DataGridHeader>(ModelHelper.GetUsersWithHighestPrevileges());
                    await Task.Run(() => PrepareUsersWithHighestPrivilages());
                    break;
            }
        }

        /// <summary>
        /// CommandName: Prepares User list with highest privileges
        /// </summary>
        private async void PrepareUsersWithHighestPrivilages()
        {
            try
            {
                // Shows the busy state; the finally block clears it even when the load throws.
                IsBusy = true;
                // AuditFilter is filled first, so the Limit values set below are the ones passed
                // to UserAnalytics.
                FillAuditFilterDate();
                if (IsViewAll)
                {
                    AuditFilter.Limit = 0;
                    // For list resources the limit stays 0 and the second header becomes "List
                    // Name". Otherwise the limit becomes 10 and the header goes back to "Site
                    // Name", so switching resource kinds keeps a single header that relabels back
                    // and forth.
                    if (IsListResources)
                    {
                        var column = DataGridColumnNames.FirstOrDefault(s => s.Name == "Site Name");
                        if (column != null)
                            column.Name = "List Name";
                    }
                    else
                    {
                        AuditFilter.Limit = 10;
                        var column = DataGridColumnNames.FirstOrDefault(s => s.Name == "List Name");
                        if (column != null)
                        {
                            column.Name = "Site Name";
                        }
                    }
                    // Read after the rename so the selected names match the current headers.
                    SelectedColumnNames = new List<string>(GetSelectedColumnNames());
                }
                else
                {
                    // The card always shows these three fixed columns.
                    SelectedColumnNames = new List<string>()
                    {
                        "Name",
                        "Permissions",
                        "Site Name"
                    };
                }
                // The audit filter is passed only in view-all mode; the card gets null and relies
                // on the limit alone.
                var reportList = await UserAnalytics.GetUsersWithHighestPrevileges(Connection, SMResources, AuditFilter.Limit, IsViewAll ? AuditFilter : null);
                Items = CollectionViewSource.GetDefaultView(reportList);
                HasItems = reportList.Count > 0;
                if (IsViewAll)
                {
                    _userPrevileges = reportList;
                    // This method runs on a worker thread, so grouping and sorting the view are
                    // marshalled to the UI dispatcher. Rows are grouped by HighestPrevilege, then
                    // sorted by that value and by SiteName within each group.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("HighestPrevilege"));
                        Items.SortDescriptions.Add(new SortDescription("HighestPrevilege", ListSortDirection.Ascending));
                        Items.SortDescriptions.Add(new SortDescription("SiteName", ListSortDirection.Ascending));
                    }));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; because the method is async void, no caller
                // could observe them.
                GoverananceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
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
            switch (ReportItemType)
            {
                case ReportItemType.UserPrevileges:
                case ReportItemType.TopUsersWithHighestPrevilege:
                case ReportItemType.UsersWithHighestPrevilege:
                    // GetDefaultView returns the same view for the same list, so the grouping
                    // added at load time may already be there; the count check avoids adding a
                    // second, duplicate grouping level.
                    Items = CollectionViewSource.GetDefaultView(_userPrevileges);
                    if (Items.GroupDescriptions.Count == 0)
                        Items.GroupDescriptions.Add(new PropertyGroupDescription("HighestPrevilege"));
                    break;
            }
            HasItems = _userPrevileges.Count > 0;
            IsBusy = false;
        }

        /// <summary>
        /// Search the Files or Items
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            // Search applies only to the view-all grid and only when Enter is pressed with
            // non-blank text.
            if (IsViewAll)
            {
                try
                {
                    if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                    {
                        switch (ReportItemType)
                        {
                            case ReportItemType.UserPrevileges:
                            case ReportItemType.TopUsersWithHighestPrevilege:
                            case ReportItemType.UsersWithHighestPrevilege:
                                // A row matches when any column that is currently shown contains
                                // the text, ignoring case. For example, "sales" with "Site Name"
                                // shown matches a row whose SiteName is "Sales Hub". The "Web
                                // Title" column is checked against the user's name.
                                var results = await Task.Run(() => new List<UserPrevileges>(
                                            _userPrevileges.Where(item => (IsColumAvailable("Web Title") && item.User.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                (IsColumAvailable("Email") && item.User.Email.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                (IsColumAvailable("Is Site Admin") && item.User.IsSiteAdmin.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                (IsColumAvailable("Guest") && item.User.IsShareByEmailGuestUser.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                (IsColumAvailable("Site Collection Url") && item.User.SiteCollectionUrl.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                (IsColumAvailable("Login Name") && item.User.LoginName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                (IsColumAvailable("Name") && item.User.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                (IsColumAvailable("Id") && item.User.Id.ToString().Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                (IsColumAvailable("Site Name") && item.SiteName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                                                (IsColumAvailable("Highest Previlege") && item.HighestPrevilege.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)))));
                                // The result is a new list, which has a new view with no grouping,
                                // so grouping is added once here; the sort order from loading is
                                // not carried over.
                                Items = CollectionViewSource.GetDefaultView(results);
                                Items.GroupDescriptions.Add(new PropertyGroupDescription("HighestPrevilege"));
                                HasItems = results.Count > 0;
                                break;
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
        }

        #endregion

        #region OverRiding Methods

        /// <summary>
        /// CommandName : RefreshClicked
        /// Parameters : None
        /// </summary>
        public override async void RefreshReport()
        {
            // Clears any active search before reloading, so the fresh rows are not shown as search
            // results.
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
        public async void DateFilterChanged()
        {
            // Skipped when the control is loaded manually, or while ViewAll is publishing.
            if (!IsLoadedManually && !isViewAllClicked)
            {
                if (IsViewAll)
                {
                    await GenerateControlsAsync();
                }
                else
                    GenerateChartControl(ReportItemType);
            }
        }


        #endregion

        #region Hyperlinks Clicked Events

        /// <summary>
        /// CommandName : ViewAllClicked
        /// Parameters : None
        /// </summary>
        public void ViewAll()
        {
            // The flag brackets the publish so that filter events raised synchronously by it are
            // ignored.
            isViewAllClicked = true;
            PublishViewAllMessage(ChartControlType.ChartGrid);
            isViewAllClicked = false;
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
                       excelGenerator.CreateExcelDocumentWithAttributes<UserPrevileges>(_userPrevileges, GetExcelPath(fileName), typeof(SKModels.SecurityManager.SMUser)));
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
