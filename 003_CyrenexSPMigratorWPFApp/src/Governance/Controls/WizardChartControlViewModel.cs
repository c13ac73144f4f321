/*
 * Builds the wizard dashboard's two recent-activity lists, one for sharing and one for security,
 * from audit reports, and formats each entry for display. The constructor sets up the base chart
 * state, resolves the data provider and starts one loader on a background task, chosen by report
 * item type. The loader narrows the shared AuditFilter to the matching operations over the last
 * seven days with Limit 10, fetches the reports and adds RecentActivity rows to Actions on the UI
 * dispatcher. GetName and GetActivityTime turn each audit entry into initials and a relative time.
 * ExportData builds a new filter from the current date selection and passes it to a grid view
 * model for export.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    using Autofac;
    using Caliburn.Micro;
    using Cyrenex.SKGovernance.Services.Factory;
    using Cyrenex.SKGovernance.Services.Models;
    using Cyrenex.SKGovernance.Services.SPHelper;
    using Cyrenex.SPMigrator.Helper;
    using Cyrenex.SPMigrator.Helper.ConfigPackage;
    using Cyrenex.SPMigrator.SKModels;
    using Cyrenex.SPMigrator.SKModels.Governance;
    using Cyrenex.SPMigrator.SKModels.SecurityManager;
    using Cyrenex.SPMigrator.WPF.App.Controls;
    using Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls;
    using Cyrenex.SPMigrator.WPF.App.Governance.Controls.Tooltip;
    using Cyrenex.SPMigrator.WPF.App.Governance.Models;
    using NormeZo;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using MessageBox = System.Windows.MessageBox;

    public class WizardChartControlViewModel : ChartControlsBaseScreen
    {
        #region Properties

        /// <summary>
        /// The loaders fill this list on the UI dispatcher, and the view binds to it.
        /// </summary>
        private BindableCollection<RecentActivity> actions;

        public BindableCollection<RecentActivity> Actions
        {
            get
            {
                return actions;
            }
            set
            {
                actions = value;
                this.NotifyOfPropertyChange(() => Actions);
            }
        }

        /// <summary>
        /// Resolved from GovernanceConfig in the constructor; both loaders fetch audit reports
        /// through it.
        /// </summary>
        public ISPDataProvider SPDataProvider { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// parentId also becomes this view model's ViewModelId. The order of steps matters: Actions
        /// and SPDataProvider must be set before GenrateChartControl is called, because the loader
        /// it starts adds to Actions and calls SPDataProvider.
        /// </summary>
        public WizardChartControlViewModel(
            Guid parentId,
            IGovernanceBaseFactory governanceBaseFactory,
            IEventAggregator eventAggregator,
            List<SMResource> sMResources,
            ReportModule reportModule = ReportModule.Wizard,
            ReportItemType reportItemType = ReportItemType.None,
            AuditFilter auditFilter = null)
            : base(parentId,
                  governanceBaseFactory,
                  eventAggregator,
                  sMResources,
                  reportModule)
        {
            ViewModelId = parentId;
            Actions = new BindableCollection<RecentActivity>();

            // IsLoadedManually stays true only while InitializeDateFilter applies the incoming
            // auditFilter, then returns to false.
            IsLoadedManually = true;
            InitializeDateFilter(auditFilter);
            IsLoadedManually = false;

            NoItemsFoundMsg = "No recent activity found";
            SelectedReportItemType = reportItemType;
            SPDataProvider = GovernanceConfig.GetInstance<ISPDataProvider>();
            GenrateChartControl(reportItemType);
            // The date filter is hidden because the loaders always query the last seven days,
            // whatever is selected.
            DateFilterVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Picks the title and the loader from the report item type; for any other type this method
        /// sets no title and loads nothing. Task.Run returns at once, so the constructor finishes
        /// before any data arrives, and errors must be caught inside the loaders because nothing
        /// awaits them.
        /// </summary>
        private void GenrateChartControl(ReportItemType reportItemType)
        {
            switch (reportItemType)
            {
                case ReportItemType.RecentSharingActivities:
                    Title = "Recent sharing activities";
                    Task.Run(() => PrepareRecentSharingActivities());
                    break;
                case ReportItemType.RecentSecurityActivities:
                    Title = "Recent security activities";
                    Task.Run(() => PrepareRecentSecurityActivities());
                    break;
            }
        }

        #endregion

        #region Publlic methods

        /// <summary>
        /// Changes the shared AuditFilter in place, so its operations, limit and date settings stay
        /// on it after the call. The await on Dispatcher.BeginInvoke waits until the rows have been
        /// added. The rows must be added on the dispatcher because Actions notifies the bound view
        /// of each change, and the finally block therefore clears IsBusy only after the view has
        /// been updated.
        /// </summary>
        public async void PrepareRecentSharingActivities()
        {
            try
            {
                this.IsBusy = true;
                AuditFilter.AuditOperations = OperationConstant.ListOfSharingActivies;
                AuditFilter.Limit = 10;
                AuditFilter.DateFilter = DateFilter.LastSevenDays;
                List<AuditReportView> activities = await SPDataProvider.GetAuditReports(SMResources, AuditFilter);

                await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var activity in activities)
                    {
                        // Action holds the operation's enum description in lower case;
                        // ActivityTime is worked out from local time, while ActivityAt keeps the
                        // raw CreationTime.
                        Actions.Add(new RecentActivity()
                        {
                            UITag = GetName(activity),
                            UserGroupName = activity.UserName,
                            ActivityTime = GetActivityTime(activity.CreationTime.ToLocalTime()),
                            Action = activity.Operation.GetEnumDescription().ToLower(),
                            ObjectId = activity.ObjectId,
                            UserEmail = activity.UserEmail,
                            ActivityAt = activity.CreationTime
                        });
                    }


                    HasItems = Actions.Count > 0;
                    this.IsBusy = false;

                }));
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Builds upper-case initials from the first letter of each space-separated word of
        /// UserName, or of UserId when UserName is null or empty. For example, "first second" gives
        /// "f", then "fs", and returns "FS"; a UserId of "jsmith" gives "J".
        /// </summary>
        private string GetName(AuditReportView reportView)
        {
            var users = string.IsNullOrEmpty(reportView.UserName) ? reportView.UserId?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : reportView.UserName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (users != null)
            {
                // When the source holds only spaces, RemoveEmptyEntries leaves no words, so the
                // result is an empty string.
                var uiTag = string.Empty;
                foreach (var user in users)
                {
                    uiTag += $"{user[0].ToString()}";
                }

                return uiTag.ToUpper();
            }

            // Reached only when UserName is null or empty and UserId is null, so the result here
            // is null.
            return reportView.UserId?[0].ToString() ?? (reportView.UserName?.Length > 0 ? reportView.UserName[0].ToString() : null);
        }

        /// <summary>
        /// Follows the same flow as the sharing loader, but with SecurityOperations as the
        /// operation set.
        /// </summary>
        public async void PrepareRecentSecurityActivities()
        {
            try
            {
                this.IsBusy = true;
                AuditFilter.AuditOperations = OperationConstant.SecurityOperations;
                AuditFilter.Limit = 10;
                AuditFilter.DateFilter = DateFilter.LastSevenDays;
                List<AuditReportView> activities = await SPDataProvider.GetAuditReports(SMResources, AuditFilter);

                await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var activity in activities)
                    {
                        // Unlike the sharing list, the name shown falls back to UserId when
                        // UserName is null.
                        Actions.Add(new RecentActivity()
                        {
                            UITag = GetName(activity),
                            UserGroupName = activity.UserName ?? activity.UserId,
                            ActivityTime = GetActivityTime(activity.CreationTime.ToLocalTime()),
                            Action = activity.Operation.GetEnumDescription().ToLower(),
                            ObjectId = activity.ObjectId,
                            UserEmail = activity.UserEmail,
                            ActivityAt = activity.CreationTime
                        });
                    }

                    HasItems = Actions.Count > 0;
                    this.IsBusy = false;
                }));

            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Null or empty input is ignored, and any failure from Process.Start is logged rather than
        /// thrown to the caller.
        /// </summary>
        public void OpenUrl(string url)
        {
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    System.Diagnostics.Process.Start(url);
                }
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Days are counted between calendar dates, not from elapsed time. On the same day the
        /// label uses whole hours, then minutes, then "Just now": 2 h 40 min earlier gives "2 hours
        /// ago", 45 min gives "45 minutes ago" and 30 s gives "Just now". Yesterday at 23:50, seen
        /// at 00:10, gives "1 day ago". The caller passes a local time so that it compares
        /// correctly with DateTime.Today and DateTime.Now.
        /// </summary>
        private string GetActivityTime(DateTime dateTime)
        {
            TimeSpan timeSpan = DateTime.Today.Date.Subtract(dateTime.Date);

            if (timeSpan.Days == 0)
            {
                timeSpan = DateTime.Now.Subtract(dateTime);
                return timeSpan.Hours > 0
                          ? $"{timeSpan.Hours} hours ago"
                          : (timeSpan.Minutes > 0
                          ? $"{timeSpan.Minutes} minutes ago"
                          : "Just now");
            }
            else
            {
                return timeSpan.Days == 1
                            ? $"{timeSpan.Days} day ago"
                            : $"{timeSpan.Days} days ago";
            }
        }

        /// <summary>
        /// Uses the view's selected date filter and its From and To dates rather than the fixed
        /// seven-day window the loaders use, with Limit 0 instead of 10. Only the two
        /// recent-activity types export; for any other type the method just logs start and
        /// completion. IsBusy is cleared on every path.
        /// </summary>
        public async void ExportData()
        {
            try
            {
                IsEllipsesButtonChecked = false;
                GovernanceConfig.Logger.LogInfoMessage("[ExportReport]:Started");
                IsBusy = true;
                var auditFilter = new AuditFilter
                {
                    DateFilter = SelectedDateFilter,
                    FromDateTime = FromDate,
                    ToDateTime = ToDate,
                    Limit = 0
                };

                switch (SelectedReportItemType)
                {
                    case ReportItemType.RecentSharingActivities:
                    case ReportItemType.RecentSecurityActivities:
                        // A new grid view model handles each export. The export is awaited, so
                        // IsBusy stays set until it finishes.
                        AuditReportGridControlViewModel auditreport = new AuditReportGridControlViewModel(GovernanceConfig, SelectedReportItemType, ReportModule, SMResources, Connection);
                        await auditreport.StartExportingGraphData(auditFilter, GetNameByReportItemType());
                        auditreport = null;
                        break;
                }
                GovernanceConfig.Logger.LogInfoMessage("[ExportReport]:Completed");
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

    }
}
