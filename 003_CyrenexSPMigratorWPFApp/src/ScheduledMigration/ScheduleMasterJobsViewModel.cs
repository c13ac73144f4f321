using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Core;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// The master jobs tab of the scheduling home screen: one row a master job (a plan grouping
    /// scheduled items), a page at a time. Expanding a row builds that plan's screen
    /// (ScheduleMasterHomeViewModel) and loads its items; the plan screens ask this list, through
    /// OpenScheduleItemOperationMessage, to edit or delete their items, and report their totals
    /// through UpdateMasterJobMessage. A job whose browser sign-in expired is signed in again here
    /// (BrowserLoginDialog); the plan's jobs then take the new cookies (UpdateCookies) and are saved.
    /// </summary>
    public class ScheduleMasterJobsViewModel : PaginationBaseScreen, IHandle<UpdateMasterJobMessage>,
        IHandle<OpenScheduleItemOperationMessage>, IHandle<UpdateTeamsJobsMessage>, IHandle<CookieSenderMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IMigrationHistoryManager _migrationHistoryManager;
        private readonly IMetroDialogManager _dialogManager;

        private BindableCollection<ScheduledMasterModel> masterJobItems = new BindableCollection<ScheduledMasterModel>();
        private ScheduledMasterModel selectedMasterJob;
        private ScheduleConfigurationViewModel scheduleJobConfiguration;
        private Visibility overlayVisibility = Visibility.Collapsed;
        private ItemsPerPage currentItemsPerPage = ItemsPerPage.Fifty;

        /// <summary>The plan whose item edit is open in the overlay.</summary>
        private ScheduledMasterModel _editingMasterJob;

        /// <summary>The job signing in again through BrowserLoginDialog, which answers to this id.</summary>
        private ScheduledItemViewModel _signingIn;
        private readonly Guid _browserLoginId = Guid.NewGuid();
        private BrowserLoginDialogViewModel browserLoginDialog;

        public BrowserLoginDialogViewModel BrowserLoginDialog
        {
            get { return browserLoginDialog; }
            set { browserLoginDialog = value; NotifyOfPropertyChange(() => BrowserLoginDialog); }
        }

        public override string DisplayName { get => "Master Jobs"; set { } }

        public BindableCollection<ScheduledMasterModel> MasterJobItems
        {
            get { return masterJobItems; }
            set { masterJobItems = value; NotifyOfPropertyChange(() => MasterJobItems); }
        }

        public ScheduledMasterModel SelectedMasterJob
        {
            get { return selectedMasterJob; }
            set { selectedMasterJob = value; NotifyOfPropertyChange(() => SelectedMasterJob); }
        }

        public ScheduleConfigurationViewModel ScheduleJobConfiguration
        {
            get { return scheduleJobConfiguration; }
            set { scheduleJobConfiguration = value; NotifyOfPropertyChange(() => ScheduleJobConfiguration); }
        }

        public Visibility OverlayVisibility
        {
            get { return overlayVisibility; }
            set { overlayVisibility = value; NotifyOfPropertyChange(() => OverlayVisibility); }
        }

        public ItemsPerPage CurrentItemsPerPage
        {
            get { return currentItemsPerPage; }
            set
            {
                currentItemsPerPage = value;
                NotifyOfPropertyChange(() => CurrentItemsPerPage);
                GridSettings.PageIndex = 1;
            }
        }

        public ScheduleMasterJobsViewModel(IEventAggregator eventAggregator, IMigrationHistoryManager historyManager, IMetroDialogManager dialogManager)
        {
            _eventAggregator = eventAggregator;
            _migrationHistoryManager = historyManager;
            _dialogManager = dialogManager;
            GridSettings = new GridSettings();
            _eventAggregator.Subscribe(this);
        }

        /// <summary>
        /// Loads the current page of master jobs (filtered by SearchText). Rows already expanded
        /// keep their plan screen. With isInit, running items left over from a previous start are
        /// first closed, for every module.
        /// </summary>
        public async Task GetAllMasterJobs(bool isInit = false)
        {
            try
            {
                IsBusy = true;
                if (isInit)
                    await _migrationHistoryManager.MoveInprogressSchedulesToCompleteAsync();

                GridSettings.ItemsPerPage = (int)CurrentItemsPerPage;
                var masters = await _migrationHistoryManager.GetScheduledMasterItemsAsync(GridSettings, SearchText);
                var histories = await _migrationHistoryManager.GetScheduledHistoriesAsync();

                var rows = new List<ScheduledMasterModel>();
                foreach (var master in masters)
                {
                    var previous = MasterJobItems?.FirstOrDefault(m => m.ScheduleMasterItem.Id == master.Id);
                    var ids = master.ScheduledItemsIds ?? new List<int>();
                    var runs = histories.Where(h => ids.Contains(h.ScheduledItemId)).ToList();
                    var row = previous ?? new ScheduledMasterModel();
                    row.ScheduleMasterItem = master;
                    row.Name = master.Name;
                    row.Status = GetStatus(ids.Count, runs.Count(h => h.ScheduledMigrationStatus == ScheduledMigrationStatus.Running), 0);
                    if (runs.Any())
                        row.LastRunDate = runs.Max(h => h.StartedOn);
                    rows.Add(row);
                }

                MasterJobItems = new BindableCollection<ScheduledMasterModel>(rows);
                HasItems = MasterJobItems.Any();
                TotalItems = GridSettings.TotalRecords;
                TotalPages = GridSettings.TotalPages;
                CurrentPageIndex = GridSettings.PageIndex;
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens or closes a plan's row. Opening builds the plan screen the first time and loads
        /// its items each time.
        /// </summary>
        public async Task ExpandRow(ScheduledMasterModel job)
        {
            if (job == null)
                return;

            job.IsExpanded = !job.IsExpanded;
            if (job.IsExpanded)
            {
                if (job.ScheduleMasterHomeViewModel == null)
                {
                    job.ScheduleMasterHomeViewModel = new ScheduleMasterHomeViewModel(_eventAggregator, _migrationHistoryManager, _dialogManager)
                    {
                        ScheduleMasterItem = job.ScheduleMasterItem
                    };
                }
                await job.ScheduleMasterHomeViewModel.GetScheduledItemsAsync();
                job.RowDetailsVisibility = Visibility.Visible;
            }
            else
            {
                job.RowDetailsVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>Selects the plan's row and shows its details (the row must be on this page).</summary>
        public void OpenMasterJobinfo(ScheduleMasterItem scheduleMasterItem)
        {
            if (scheduleMasterItem == null)
                return;

            var job = MasterJobItems.FirstOrDefault(m => m.ScheduleMasterItem.Id == scheduleMasterItem.Id);
            if (job != null)
            {
                SelectedMasterJob = job;
                job.RowDetailsVisibility = Visibility.Visible;
            }
        }

        public async void UpdateScheduledItem()
        {
            if (_editingMasterJob?.ScheduleMasterHomeViewModel == null || ScheduleJobConfiguration == null || !ScheduleJobConfiguration.IsValidDate())
                return;

            await _editingMasterJob.ScheduleMasterHomeViewModel.UpdateScheduledItem(ScheduleJobConfiguration, _editingMasterJob.ScheduleMasterItem);
            CloseUpdating();
        }

        /// <summary>Opens the browser sign-in at the site of the job's expired connection.</summary>
        public void SignInAgain(ScheduledItemViewModel item)
        {
            var config = Newtonsoft.Json.JsonConvert.DeserializeObject<MigrationConfigPackage>(item.ScheduledItem.MigrationConfig);
            var connection = item.ConnectionPosition == ConnectionPosition.Destination ? config.DestinationConnection : config.SourceConnection;
            _signingIn = item;
            BrowserLoginDialog = new BrowserLoginDialogViewModel(connection.SiteUrl, _browserLoginId, _eventAggregator, MigratorClientContext.Current.CyrenexBaseConfig, connection.IsAccessTokenAuth);
        }

        public void CloseUpdating()
        {
            OverlayVisibility = Visibility.Collapsed;
            ScheduleJobConfiguration = null;
            // A cancelled edit of several items must not leave the plan screen in that mode.
            if (_editingMasterJob?.ScheduleMasterHomeViewModel != null)
                _editingMasterJob.ScheduleMasterHomeViewModel.IsEditingMultipleSchedules = false;
            _editingMasterJob = null;
        }

        protected override Task RefreshData()
        {
            return GetAllMasterJobs();
        }

        private static string GetStatus(int scheduledCount, int runningCount, int overDueCount)
        {
            if (runningCount > 0)
                return string.Format("{0} running, {1} scheduled", runningCount, scheduledCount);
            if (overDueCount > 0)
                return string.Format("{0} overdue, {1} scheduled", overDueCount, scheduledCount);
            return string.Format("{0} scheduled", scheduledCount);
        }

        #region Handlers

        public void Handle(UpdateMasterJobMessage message)
        {
            var job = MasterJobItems?.FirstOrDefault(m => m.ScheduleMasterItem.Id == message.MasterJobId);
            if (job == null)
                return;

            job.Status = GetStatus(message.ScheduledJobsCount, message.RunningJobsCount, message.OverDueJobsCount);
            if (message.LastRunDate.HasValue)
                job.LastRunDate = message.LastRunDate.Value;
        }

        public async void Handle(OpenScheduleItemOperationMessage message)
        {
            try
            {
                var job = MasterJobItems?.FirstOrDefault(m => m.ScheduleMasterItem.Id == message.ScheduleMasterItem?.Id);
                var planScreen = job?.ScheduleMasterHomeViewModel;
                if (planScreen == null)
                    return;

                switch (message.ScheduledItemOperation)
                {
                    case ScheduledItemOperation.EditSchedule:
                        _editingMasterJob = job;
                        // One item edits a copy of that item; several items start from a blank
                        // schedule that is applied to each of them.
                        var configuration = planScreen.SelectedScheduledItem != null && !planScreen.IsEditingMultipleSchedules
                            ? new ScheduleConfigurationViewModel(planScreen.SelectedScheduledItem) { CanShowErrorMsg = true }
                            : new ScheduleConfigurationViewModel() { CanShowErrorMsg = true };
                        await configuration.GetScheduledItemsAsync(job.ScheduleMasterItem.MigrationModule, message.SelectedScheduleItemIds ?? new List<int>());
                        ScheduleJobConfiguration = configuration;
                        OverlayVisibility = Visibility.Visible;
                        break;
                    case ScheduledItemOperation.DeleteJob:
                        var result = await _dialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, SKConstant.DeleteConfirmMessage, 80), this);
                        if (result == MetroDialogResult.Ok)
                        {
                            await planScreen.StartDeletingScheduleItems();
                            await GetAllMasterJobs();
                        }
                        break;
                    case ScheduledItemOperation.EditSettings:
                        // The settings screens of each kind open inside the plan screen.
                        planScreen.OpenSettings(message.SelectedScheduleItemIds);
                        break;
                }
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
        }

        public async void Handle(UpdateTeamsJobsMessage message)
        {
            await GetAllMasterJobs();
        }

        /// <summary>
        /// The sign-in's cookies go to the job's browser sign-in connections on that site; its plan's jobs take the
        /// job's connections (UpdateCookies) and are saved, so their runs sign in with them. A sign-in that sends no
        /// cookies (closed without signing in) leaves the job as it was and tells the user why.
        /// </summary>
        public async void Handle(CookieSenderMessage message)
        {
            var item = _signingIn;
            if (message.ViewModelId != _browserLoginId || message.IsCookiesCleared || item == null)
                return;
            _signingIn = null;
            BrowserLoginDialog = null;
            try
            {
                if (message.Cookies == null || message.Cookies.Count == 0)
                    throw new InvalidOperationException("The browser sign-in sent no cookies. " + message.ErrorMsg);
                var config = Newtonsoft.Json.JsonConvert.DeserializeObject<MigrationConfigPackage>(item.ScheduledItem.MigrationConfig);
                foreach (var connection in new[] { config.SourceConnection, config.DestinationConnection })
                    if (connection?.AuthenticationType == AuthenticationType.BrowserBased && new Uri(connection.SiteUrl).Authority.Equals(new Uri(message.SiteUrl).Authority, StringComparison.OrdinalIgnoreCase))
                        connection.Cookies = message.Cookies.Cast<Cookie>().ToList();
                item.ScheduledItem.MigrationConfig = Newtonsoft.Json.JsonConvert.SerializeObject(config);
                var planScreen = MasterJobItems.FirstOrDefault(m => m.ScheduleMasterHomeViewModel?.Scheduled?.Any(s => s.ScheduledJobs.Contains(item)) == true)?.ScheduleMasterHomeViewModel;
                if (planScreen == null)
                    return;
                planScreen.UpdateCookies(item);
                foreach (var job in planScreen.Scheduled.SelectMany(s => s.ScheduledJobs))
                    await _migrationHistoryManager.UpdateScheduledItemAsync(job.ScheduledItem);
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
                await _dialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(_eventAggregator, _browserLoginId, ex, ex.GetExceptionMessage()), this);
            }
        }

        #endregion
    }
}
