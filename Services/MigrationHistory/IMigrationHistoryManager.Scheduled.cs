using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.MigrationHistory
{
    /// <summary>
    /// The scheduled jobs in the program's store: scheduled items, master jobs (Teams plans
    /// grouping items) and the history of their runs.
    /// </summary>
    public partial interface IMigrationHistoryManager
    {
        /// <summary>Stores a new item, gives it the next id and returns that id.</summary>
        Task<int> SaveScheduledItemAsync(ScheduledItem item);

        Task UpdateScheduledItemAsync(ScheduledItem item);

        Task UpdateScheduleItemsAsync(List<ScheduledItem> items);

        /// <summary>The item with this id, or null.</summary>
        Task<ScheduledItem> GetScheduledItemAsync(int id);

        /// <summary>Removes the item and its runs; returns the number of items removed.</summary>
        Task<int> DeleteScheduledItemAsync(ScheduledItem item);

        Task<List<ScheduledItem>> GetAllScheduledItemsAsync(ScheduledMigrationStatus status);

        /// <summary>
        /// Every single job in this status, a master job's items among them (the tick runs those through
        /// their master job); the master jobs themselves are not items.
        /// </summary>
        Task<List<ScheduledItem>> GetAllIndividualScheduledItemsAsync(ScheduledMigrationStatus status);

        /// <summary>The module's items in this status, among ids when ids has any.</summary>
        Task<List<ScheduledItem>> GetSchedduledItemsAsync(MigrationModule module, ScheduledMigrationStatus status, List<int> ids);

        /// <summary>The module's items with these ids.</summary>
        Task<List<ScheduledItem>> GetScheduledItemsAsync(MigrationModule module, List<int> ids);

        /// <summary>
        /// After a restart nothing is running: runs left Running are closed as Completed, and items
        /// left Running go back to Scheduled (one-time items to Completed). Only the module's, when given.
        /// </summary>
        Task MoveInprogressSchedulesToCompleteAsync(MigrationModule? module = null);

        /// <summary>Repeating items past their end date leave the queue (Completed).</summary>
        Task MoveExpiredJobsToCompleteAsync();

        /// <summary>Stores a new run, gives it the next id and returns that id.</summary>
        Task<int> SaveScheduledHistoryAsync(ScheduledHistory history);

        Task UpdateScheduledHistoryAsync(ScheduledHistory history);

        /// <summary>Every run, with its item's name, module and object.</summary>
        Task<List<ScheduledHistoryView>> GetScheduledHistoriesAsync();

        Task<List<ScheduledHistoryView>> GetScheduledHistoriesAsync(int scheduledItemId);

        /// <summary>One page of the completed runs, newest first, whose item name holds searchText.</summary>
        Task<List<ScheduledHistoryView>> GetScheduledHistoriesAsync(GridSettings gridSettings, string searchText);

        Task<List<ScheduledHistoryView>> GetScheduledHistoriesAsync(GridSettings gridSettings, List<int> scheduledItemIds, string searchText);

        /// <summary>One page of an item's runs in this outcome (NotSet: any), newest first.</summary>
        Task<List<ScheduledHistoryDetails>> GetAllScheduledHistoryAsync(GridSettings gridSettings, MigrationStatus status, int scheduledItemId);

        Task<int> SaveScheduledMasterItemAsync(ScheduleMasterItem item);

        Task UpdateScheduledMasterItemAsync(ScheduleMasterItem item);

        Task DeleteScheduledMasterItemAsync(ScheduleMasterItem item);

        /// <summary>The id of the module's master job grouping this item, or 0.</summary>
        Task<int> GetScheduledMasterJobIdAsync(string scheduledItemId, MigrationModule module);

        /// <summary>True when the master job exists and every item it groups has completed.</summary>
        Task<bool> IsMasterJobIsCompleted(int masterJobId);

        /// <summary>The module's one-time master jobs still waiting to run (parents a job can follow).</summary>
        Task<List<ScheduleMasterItem>> FetchOneTimeScheduledMasterJobs(MigrationModule module);

        Task<List<ScheduleMasterItem>> FetchOtherOneTimeScheduledMasterJobs(MigrationModule module, int jobId);

        /// <summary>One page of the master jobs, newest first, whose name holds searchText (empty: all).</summary>
        Task<List<ScheduleMasterItem>> GetScheduledMasterItemsAsync(GridSettings gridSettings, string searchText);
    }
}
