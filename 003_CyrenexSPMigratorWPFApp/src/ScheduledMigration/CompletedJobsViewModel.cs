/*
 * View model for a paged, searchable grid of completed scheduled-migration history entries. The
 * constructor subscribes to the event aggregator and sets a default page size. A load goes through
 * GetCompletedHistoryAsync, which can be started by a page-size change, by the base class's
 * RefreshData, or by an UpdateScheduledMigrationsMessage whose CanUpdate is set. Each load queries
 * the history manager with the shared GridSettings and search text, then copies the paging totals
 * from GridSettings into the base screen's properties. OpenSession fetches the scheduled item
 * behind the selected row and publishes a message to open it.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.WPF.App.Core;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
  
    public class CompletedJobsViewModel : PaginationBaseScreen, IHandle<UpdateScheduledMigrationsMessage>
    {
        private string displayName = "Completed History";
        /// <summary>
        /// Stays true from construction until the screen is first activated; while it is true,
        /// changing the page size does not start a query.
        /// </summary>
        private bool _isFirstTimeLoad;
        public string TabImage { get { return "/Cyrenex.SPMigrator.WPF.App;component/Images/history.png"; } }
        private readonly IEventAggregator _eventAggregator;

        private IMigrationHistoryManager _migrationHistoryManager { get; set; }
        public bool IsSessionView { get { return true; } }

        public override string DisplayName
        {
            get { return displayName; }
            set
            {
                displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }
        private ItemsPerPage currentItemsPerPage;
        public ItemsPerPage CurrentItemsPerPage
        {
            get { return currentItemsPerPage; }
            set
            {
                currentItemsPerPage = value;
                NotifyOfPropertyChange(() => CurrentItemsPerPage);
                // Each page-size change restarts at page 1; for example, page 3 at 10 rows per
                // page may not exist once 50 rows per page are shown.
                this.GridSettings.PageIndex = 1;
                if(!_isFirstTimeLoad)
                    GetCompletedHistoryAsync();
            }
        }
        private BindableCollection<Services.ScheduledMigration.ScheduledHistoryView> completedItems;
        public BindableCollection<Services.ScheduledMigration.ScheduledHistoryView> CompletedItems
        {
            get { return completedItems; }
            set
            {
                completedItems = value;
                NotifyOfPropertyChange(() => CompletedItems);
            }
        }

        private Services.ScheduledMigration.ScheduledHistoryView selectedHistory;
        public Services.ScheduledMigration.ScheduledHistoryView SelectedHistory
        {
            get { return selectedHistory; }
            set
            {
                selectedHistory = value;
                NotifyOfPropertyChange(() => SelectedHistory);
            }
        }

        /// <summary>
        /// When this list holds ids, loads are limited to those scheduled items; when it is null or
        /// empty, the unfiltered query is used.
        /// </summary>
        public List<int> ScheduledItemIds = new List<int>();

        public CompletedJobsViewModel(IEventAggregator eventAggregator, IMigrationHistoryManager historyManger)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            this._migrationHistoryManager = historyManger;
            this.GridSettings = new GridSettings();
            _isFirstTimeLoad = true;

            // Because _isFirstTimeLoad is already true, this only sets the default page size and
            // starts no query.
            CurrentItemsPerPage = ItemsPerPage.Fifty;
            // After activation, page-size changes trigger reloads.
            this.Activated += CompletedJobsViewModel_Activated;
        }

        private void CompletedJobsViewModel_Activated(object sender, ActivationEventArgs e)
        {
            _isFirstTimeLoad = false;
        }

        public async Task GetCompletedHistoryAsync()
        {
            IsBusy = true;
            // The enum's numeric value is used as the page size sent to the manager.
            this.GridSettings.ItemsPerPage = (int)CurrentItemsPerPage;
            List<Services.ScheduledMigration.ScheduledHistoryView> items;

            // Picks the overload that takes the id filter only when there is at least one id.
            if(ScheduledItemIds != null && ScheduledItemIds.Count > 0)
            {
                items = await _migrationHistoryManager.GetScheduledHistoriesAsync(this.GridSettings, ScheduledItemIds, SearchText);
            }
            else {
                items = await _migrationHistoryManager.GetScheduledHistoriesAsync(this.GridSettings, SearchText);
            }
           
            // A new collection replaces the old one, so the setter raises a change notification
            // for the grid.
            CompletedItems = new BindableCollection<Services.ScheduledMigration.ScheduledHistoryView>(items);
            HasItems = CompletedItems.Any();
            // GridSettings is read after the query for the total record and page counts shown by
            // the pager.
            TotalItems = this.GridSettings.TotalRecords;
            TotalPages = this.GridSettings.TotalPages;
            CurrentPageIndex = this.GridSettings.PageIndex;
            IsBusy = false;
        }

        public async Task OpenSession()
        {
            // Does nothing when no row is selected.
            if(SelectedHistory != null)
            {
                var item = await _migrationHistoryManager.GetScheduledItemAsync(SelectedHistory.ScheduledItemId);
                // Publishes on the calling thread, pairing the fetched scheduled item with the
                // selected row converted by ToHistory.
                _eventAggregator.PublishOnCurrentThread(new OpenScheduledSession(item, SelectedHistory.ToHistory()));
            }
        }

        protected override async Task RefreshData()
        {
            await GetCompletedHistoryAsync();
        }

        /// <summary>
        /// Uses async void to match the handler's void signature, and reloads only for a non-null
        /// message with CanUpdate set.
        /// </summary>
        public async void Handle(UpdateScheduledMigrationsMessage message)
        {
            if (message != null && message.CanUpdate)
                 await GetCompletedHistoryAsync();
        }
    }
}
