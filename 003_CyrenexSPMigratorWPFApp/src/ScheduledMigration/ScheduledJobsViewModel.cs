using Caliburn.Micro;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Core;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// The full list behind the home tab's "More" of its scheduled or expired jobs, one page at a
    /// time, newest first. Scheduled lists the jobs waiting to run that no master job groups; Expired
    /// lists the jobs the store has moved to Completed (past their end, or one-time jobs that ran),
    /// as the home tab does. A job is edited in place with the schedule editor.
    /// </summary>
    public class ScheduledJobsViewModel : PaginationBaseScreen, IHandle<UpdateScheduledMigrationsMessage>
    {
        private readonly IMigrationHistoryManager _migrationHistoryManager;
        private ScheduledMigrationStatus status;
        private BindableCollection<ScheduledItem> scheduledItems;
        private ScheduledItem selectedScheduledItem;
        private ScheduleConfigurationViewModel scheduleJobConfiguration;
        private bool isUpdating;

        public ScheduledJobsViewModel(IEventAggregator eventAggregator, IMigrationHistoryManager historyManager)
        {
            _migrationHistoryManager = historyManager;
            eventAggregator.Subscribe(this);
            GridSettings = new GridSettings { ItemsPerPage = (int)ItemsPerPage.Fifty };
        }

        public string TabImage => "/Cyrenex.SPMigrator.WPF.App;component/Images/history.png";

        public bool IsSessionView => true;

        /// <summary>Which list the tab shows; its title follows.</summary>
        public ScheduledMigrationStatus Status
        {
            get { return status; }
            set
            {
                status = value;
                DisplayName = value == ScheduledMigrationStatus.Expired ? "Expired Jobs" : "Scheduled Jobs";
                NotifyOfPropertyChange(() => Status);
            }
        }

        public BindableCollection<ScheduledItem> ScheduledItems
        {
            get { return scheduledItems; }
            set { scheduledItems = value; NotifyOfPropertyChange(() => ScheduledItems); }
        }

        public ScheduledItem SelectedScheduledItem
        {
            get { return selectedScheduledItem; }
            set { selectedScheduledItem = value; NotifyOfPropertyChange(() => SelectedScheduledItem); }
        }

        /// <summary>The schedule editor of the job being edited (null when none is).</summary>
        public ScheduleConfigurationViewModel ScheduleJobConfiguration
        {
            get { return scheduleJobConfiguration; }
            set { scheduleJobConfiguration = value; NotifyOfPropertyChange(() => ScheduleJobConfiguration); }
        }

        public bool IsUpdating
        {
            get { return isUpdating; }
            set { isUpdating = value; NotifyOfPropertyChange(() => IsUpdating); }
        }

        /// <summary>Reads the list again and shows the page GridSettings names.</summary>
        public async Task GetScheduledItemsAsync()
        {
            IsBusy = true;
            try
            {
                var items = Status == ScheduledMigrationStatus.Expired
                    ? await _migrationHistoryManager.GetAllScheduledItemsAsync(ScheduledMigrationStatus.Completed)
                    : await _migrationHistoryManager.GetAllIndividualScheduledItemsAsync(ScheduledMigrationStatus.Scheduled);
                IEnumerable<ScheduledItem> ordered = Status == ScheduledMigrationStatus.Expired
                    ? items.OrderByDescending(s => s.CompletedOn)
                    : items.OrderByDescending(s => s.Id);

                var pageSize = Math.Max(1, GridSettings.ItemsPerPage);
                GridSettings.TotalRecords = items.Count;
                GridSettings.TotalPages = (items.Count + pageSize - 1) / pageSize;
                // A page past the end (jobs left the list since) falls back to the last one.
                GridSettings.PageIndex = Math.Max(1, Math.Min(GridSettings.PageIndex, GridSettings.TotalPages));

                ScheduledItems = new BindableCollection<ScheduledItem>(ordered.Skip((GridSettings.PageIndex - 1) * pageSize).Take(pageSize));
                HasItems = ScheduledItems.Any();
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

        protected override async Task RefreshData()
        {
            await GetScheduledItemsAsync();
        }

        /// <summary>Opens the schedule editor on the job (the selected one when none is given).</summary>
        public async void EditScheduledItem(ScheduledItem editItem)
        {
            editItem = editItem ?? SelectedScheduledItem;
            if (editItem == null)
                return;
            SelectedScheduledItem = editItem;
            ScheduleJobConfiguration = new ScheduleConfigurationViewModel(editItem) { CanShowErrorMsg = true };
            await ScheduleJobConfiguration.GetScheduledItemsAsync();
            IsUpdating = true;
        }

        /// <summary>
        /// Saves the edited schedule: a parent stays only on a one-time job, and an expired job
        /// edited goes back to Scheduled, as on the home tab.
        /// </summary>
        public async void UpdateScheduledItem()
        {
            var job = ScheduleJobConfiguration;
            if (job == null || SelectedScheduledItem == null || !job.IsValidDate())
                return;
            try
            {
                if (job.SelectedInterval == ScheduleInterval.Date && job.ScheduleParent != null)
                {
                    SelectedScheduledItem.ParentId = job.ScheduleParent.Id;
                    SelectedScheduledItem.ParentName = job.ScheduleParent.Title;
                }
                else
                {
                    SelectedScheduledItem.ParentId = 0;
                    SelectedScheduledItem.ParentName = string.Empty;
                }
                if (SelectedScheduledItem.MigrationStatus == ScheduledMigrationStatus.Completed)
                    SelectedScheduledItem.MigrationStatus = ScheduledMigrationStatus.Scheduled;
                SelectedScheduledItem.Name = job.ScheduleName;
                SelectedScheduledItem.ScheduledDate = job.ScheduledDate;
                SelectedScheduledItem.ScheduleInterval = job.SelectedInterval;
                SelectedScheduledItem.ScheduleConfig = job.ScheduleConfig;
                SelectedScheduledItem.StartsFrom = job.StartFrom;
                SelectedScheduledItem.EndsOn = job.EndsOn;
                SelectedScheduledItem.ModifiedOn = DateTime.Now;
                await _migrationHistoryManager.UpdateScheduledItemAsync(SelectedScheduledItem);
                CloseUpdating();
                await GetScheduledItemsAsync();
            }
            catch (Exception ex)
            {
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
        }

        public void CloseUpdating()
        {
            IsUpdating = false;
            ScheduleJobConfiguration = null;
        }

        public async void Handle(UpdateScheduledMigrationsMessage message)
        {
            if (message != null && message.CanUpdate)
                await GetScheduledItemsAsync();
        }
    }
}
