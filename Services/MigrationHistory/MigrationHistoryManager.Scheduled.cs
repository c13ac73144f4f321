/*
 * Scheduled items, their runs and master jobs are kept as three JSON lists, and each list is read
 * or rewritten whole under the store lock through Read and Change. New entries get an id one above
 * the highest stored in their own file. Updates replace the stored entry with the same id, or
 * append it when none matches. Run queries go through HistoryRows, which joins each run with its
 * item. The paged queries pass through Page, which also writes the totals back into the caller's
 * grid settings. Deleting an item removes its runs in a second write to the history file.
 */
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.MigrationHistory
{
    /// <summary>
    /// Scheduled jobs in the same local store: ScheduledItems.json, ScheduledHistory.json and
    /// ScheduledMasterItems.json. Ids are numbered from 1 in each file.
    /// </summary>
    public partial class MigrationHistoryManager
    {
        private const string ScheduledItemsFileName = "ScheduledItems.json";
        private const string ScheduledHistoryFileName = "ScheduledHistory.json";
        private const string ScheduledMasterItemsFileName = "ScheduledMasterItems.json";

        public async Task<int> SaveScheduledItemAsync(ScheduledItem item)
        {
            await Change<ScheduledItem>(ScheduledItemsFileName, items =>
            {
                // The id is chosen inside the change, under the lock, so two saves at once cannot
                // take the same id; for example, stored ids 1, 2 and 5 give 6.
                item.Id = NextId(items.Select(i => i.Id));
                // A CreatedOn set by the caller is kept and only an unset one (MinValue) is filled
                // in, while ModifiedOn is stamped on every save.
                if (item.CreatedOn == DateTime.MinValue)
                    item.CreatedOn = DateTime.Now;
                item.ModifiedOn = DateTime.Now;
                items.Add(item);
            });
            // The callback has already set item.Id by the time Change completes, so the new id can
            // be returned here.
            return item.Id;
        }

        public Task UpdateScheduledItemAsync(ScheduledItem item)
        {
            // A single update goes through the batch path, so it is one read and one write of the
            // file.
            return UpdateScheduleItemsAsync(new List<ScheduledItem> { item });
        }

        public Task UpdateScheduleItemsAsync(List<ScheduledItem> items)
        {
            return Change<ScheduledItem>(ScheduledItemsFileName, stored =>
            {
                // Null entries are skipped. Each stored entry is swapped for the object passed in
                // as a whole, and an item whose id is not stored is appended with that id
                // unchanged.
                foreach (var item in items.Where(i => i != null))
                {
                    item.ModifiedOn = DateTime.Now;
                    Replace(stored, s => s.Id == item.Id, item);
                }
            });
        }

        public async Task<ScheduledItem> GetScheduledItemAsync(int id)
        {
            return (await Read<ScheduledItem>(ScheduledItemsFileName)).FirstOrDefault(i => i.Id == id);
        }

        public async Task<int> DeleteScheduledItemAsync(ScheduledItem item)
        {
            int removed = 0;
            // removed counts the entries with this id, so it is 0 when the item was not stored;
            // its runs are still removed in the next step.
            await Change<ScheduledItem>(ScheduledItemsFileName, items => removed = items.RemoveAll(i => i.Id == item.Id));
            // Runs are matched by ScheduledItemId and removed in a separate write after the
            // item's.
            await Change<ScheduledHistory>(ScheduledHistoryFileName, runs => runs.RemoveAll(r => r.ScheduledItemId == item.Id));
            return removed;
        }

        public async Task<List<ScheduledItem>> GetAllScheduledItemsAsync(ScheduledMigrationStatus status)
        {
            return (await Read<ScheduledItem>(ScheduledItemsFileName)).Where(i => i.MigrationStatus == status).ToList();
        }

        public Task<List<ScheduledItem>> GetAllIndividualScheduledItemsAsync(ScheduledMigrationStatus status)
        {
            // Master jobs live in their own file, so the item list already holds only single items
            // and needs no further filter.
            return GetAllScheduledItemsAsync(status);
        }

        public async Task<List<ScheduledItem>> GetSchedduledItemsAsync(MigrationModule module, ScheduledMigrationStatus status, List<int> ids)
        {
            // A null or empty ids list applies no id filter and returns all of the module's items
            // in this status.
            return (await GetAllScheduledItemsAsync(status))
                .Where(i => i.MigrationModule == module && (ids == null || ids.Count == 0 || ids.Contains(i.Id)))
                .ToList();
        }

        public async Task<List<ScheduledItem>> GetScheduledItemsAsync(MigrationModule module, List<int> ids)
        {
            // Unlike GetSchedduledItemsAsync, a null or empty ids list here returns nothing, and
            // status is not filtered.
            return (await Read<ScheduledItem>(ScheduledItemsFileName))
                .Where(i => i.MigrationModule == module && ids != null && ids.Contains(i.Id))
                .ToList();
        }

        public async Task MoveInprogressSchedulesToCompleteAsync(MigrationModule? module = null)
        {
            // A null module takes every stored item; itemIds is the set of ids the two changes
            // below are limited to.
            var items = (await Read<ScheduledItem>(ScheduledItemsFileName)).Where(i => module == null || i.MigrationModule == module).ToList();
            var itemIds = new HashSet<int>(items.Select(i => i.Id));
            await Change<ScheduledHistory>(ScheduledHistoryFileName, runs =>
            {
                // With a module, only runs of that module's stored items are closed; without one,
                // every Running run is closed, including runs whose item no longer exists.
                foreach (var run in runs.Where(r => r.ScheduledMigrationStatus == ScheduledMigrationStatus.Running && (module == null || itemIds.Contains(r.ScheduledItemId))))
                {
                    run.ScheduledMigrationStatus = ScheduledMigrationStatus.Completed;
                    run.CompletedOn = DateTime.Now;
                }
            });
            await Change<ScheduledItem>(ScheduledItemsFileName, stored =>
            {
                // One-time items (ScheduleInterval.None) end as Completed, while repeating ones go
                // back to Scheduled so they can run again.
                foreach (var item in stored.Where(i => i.MigrationStatus == ScheduledMigrationStatus.Running && itemIds.Contains(i.Id)))
                    item.MigrationStatus = item.ScheduleInterval == ScheduleInterval.None ? ScheduledMigrationStatus.Completed : ScheduledMigrationStatus.Scheduled;
            });
        }

        public Task MoveExpiredJobsToCompleteAsync()
        {
            return Change<ScheduledItem>(ScheduledItemsFileName, items =>
            {
                // Only Scheduled repeating items that have an end date (not MinValue) earlier than
                // now are closed; one-time items and items with no end date stay as they are.
                foreach (var item in items.Where(i => i.MigrationStatus == ScheduledMigrationStatus.Scheduled
                    && i.ScheduleInterval != ScheduleInterval.None && i.EndsOn != DateTime.MinValue && i.EndsOn < DateTime.Now))
                {
                    item.MigrationStatus = ScheduledMigrationStatus.Completed;
                    item.CompletedOn = DateTime.Now;
                }
            });
        }

        public async Task<int> SaveScheduledHistoryAsync(ScheduledHistory history)
        {
            await Change<ScheduledHistory>(ScheduledHistoryFileName, runs =>
            {
                // Runs are numbered from their own file, independently of item ids.
                history.Id = NextId(runs.Select(r => r.Id));
                runs.Add(history);
            });
            return history.Id;
        }

        public Task UpdateScheduledHistoryAsync(ScheduledHistory history)
        {
            // A run not stored yet is appended, as with items.
            return Change<ScheduledHistory>(ScheduledHistoryFileName, runs => Replace(runs, r => r.Id == history.Id, history));
        }

        public async Task<List<ScheduledHistoryView>> GetScheduledHistoriesAsync()
        {
            return await HistoryRows<ScheduledHistoryView>(r => true);
        }

        public async Task<List<ScheduledHistoryView>> GetScheduledHistoriesAsync(int scheduledItemId)
        {
            return await HistoryRows<ScheduledHistoryView>(r => r.ScheduledItemId == scheduledItemId);
        }

        public Task<List<ScheduledHistoryView>> GetScheduledHistoriesAsync(GridSettings gridSettings, string searchText)
        {
            return GetScheduledHistoriesAsync(gridSettings, null, searchText);
        }

        public async Task<List<ScheduledHistoryView>> GetScheduledHistoriesAsync(GridSettings gridSettings, List<int> scheduledItemIds, string searchText)
        {
            // Only Completed runs are listed. A null or empty id list means every item. The search
            // is trimmed and matched case-insensitively anywhere in the item's name, so a run
            // whose item is gone (null name) matches only a blank search.
            var rows = (await HistoryRows<ScheduledHistoryView>(r => r.ScheduledMigrationStatus == ScheduledMigrationStatus.Completed
                    && (scheduledItemIds == null || scheduledItemIds.Count == 0 || scheduledItemIds.Contains(r.ScheduledItemId))))
                .Where(r => string.IsNullOrWhiteSpace(searchText) || (r.Name ?? string.Empty).IndexOf(searchText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            // Paging happens after filtering, so the totals count only the matching runs.
            return Page(rows.OrderByDescending(r => r.CompletedOn), gridSettings);
        }

        public async Task<List<ScheduledHistoryDetails>> GetAllScheduledHistoryAsync(GridSettings gridSettings, MigrationStatus status, int scheduledItemId)
        {
            // A NotSet status returns runs of every outcome.
            var rows = await HistoryRows<ScheduledHistoryDetails>(r => r.ScheduledItemId == scheduledItemId
                && (status == MigrationStatus.NotSet || r.MigrationStatus == status));
            return Page(rows.OrderByDescending(r => r.CompletedOn), gridSettings);
        }

        public async Task<int> SaveScheduledMasterItemAsync(ScheduleMasterItem item)
        {
            await Change<ScheduleMasterItem>(ScheduledMasterItemsFileName, items =>
            {
                item.Id = NextId(items.Select(i => i.Id));
                if (item.CreatedOn == DateTime.MinValue)
                    item.CreatedOn = DateTime.Now;
                // Unlike single items, master jobs get no ModifiedOn stamp.
                items.Add(item);
            });
            return item.Id;
        }

        public Task UpdateScheduledMasterItemAsync(ScheduleMasterItem item)
        {
            // A master job not stored yet is appended.
            return Change<ScheduleMasterItem>(ScheduledMasterItemsFileName, items => Replace(items, i => i.Id == item.Id, item));
        }

        public Task DeleteScheduledMasterItemAsync(ScheduleMasterItem item)
        {
            return Change<ScheduleMasterItem>(ScheduledMasterItemsFileName, items => items.RemoveAll(i => i.Id == item.Id));
        }

        public async Task<int> GetScheduledMasterJobIdAsync(string scheduledItemId, MigrationModule module)
        {
            // The item id arrives as text; text that does not parse returns 0, the same as having
            // no master job (for example, "12" gives 12 and "abc" gives 0).
            if (!int.TryParse(scheduledItemId, out int itemId))
                return 0;
            // If several master jobs of the module list the item, the first one in file order is
            // used.
            var master = (await Read<ScheduleMasterItem>(ScheduledMasterItemsFileName))
                .FirstOrDefault(m => m.MigrationModule == module && m.ScheduledItemsIds != null && m.ScheduledItemsIds.Contains(itemId));
            return master?.Id ?? 0;
        }

        public async Task<bool> IsMasterJobIsCompleted(int masterJobId)
        {
            var master = (await Read<ScheduleMasterItem>(ScheduledMasterItemsFileName)).FirstOrDefault(m => m.Id == masterJobId);
            if (master == null)
                return false;
            // Only items still stored are checked, so ids of deleted items are ignored.
            var items = (await Read<ScheduledItem>(ScheduledItemsFileName)).Where(i => master.ScheduledItemsIds.Contains(i.Id)).ToList();
            // A master job with none of its items left counts as not completed.
            return items.Count > 0 && items.All(i => i.MigrationStatus == ScheduledMigrationStatus.Completed);
        }

        public Task<List<ScheduleMasterItem>> FetchOneTimeScheduledMasterJobs(MigrationModule module)
        {
            // Passing 0 excludes nothing, because stored ids start from 1.
            return FetchOtherOneTimeScheduledMasterJobs(module, 0);
        }

        public async Task<List<ScheduleMasterItem>> FetchOtherOneTimeScheduledMasterJobs(MigrationModule module, int jobId)
        {
            return (await Read<ScheduleMasterItem>(ScheduledMasterItemsFileName))
                .Where(m => m.MigrationModule == module && m.Id != jobId && m.ScheduleInterval == ScheduleInterval.None
                    && m.MigrationStatus == ScheduledMigrationStatus.Scheduled)
                .ToList();
        }

        private static int NextId(IEnumerable<int> ids)
        {
            // DefaultIfEmpty gives 1 for an empty file instead of letting Max throw.
            return ids.DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>The runs that match, each joined with its item's name, module and object.</summary>
        private async Task<List<T>> HistoryRows<T>(Func<ScheduledHistory, bool> match) where T : ScheduledHistoryView, new()
        {
            // Items are read once into a dictionary, so each run finds its item without scanning
            // the list.
            var items = (await Read<ScheduledItem>(ScheduledItemsFileName)).ToDictionary(i => i.Id);
            return (await Read<ScheduledHistory>(ScheduledHistoryFileName)).Where(match).Select(r =>
            {
                // When a run's item is gone, the name stays null and the module and object fall
                // back to their defaults.
                items.TryGetValue(r.ScheduledItemId, out var item);
                // The new() constraint lets the same join fill either the view rows or the details
                // rows.
                return new T
                {
                    Id = r.Id,
                    ScheduledItemId = r.ScheduledItemId,
                    ReportId = r.ReportId,
                    StartedOn = r.StartedOn,
                    CompletedOn = r.CompletedOn,
                    ScheduledMigrationStatus = r.ScheduledMigrationStatus,
                    MigrationStatus = r.MigrationStatus,
                    Name = item?.Name,
                    MigrationModule = item?.MigrationModule ?? default(MigrationModule),
                    SharePointObect = item?.SharePointObect ?? default(SharePointSiteObject)
                };
            }).ToList();
        }

        public async Task<List<ScheduleMasterItem>> GetScheduledMasterItemsAsync(GridSettings gridSettings, string searchText)
        {
            // Ids only grow, so ordering by id descending puts the newest master jobs first.
            var masters = (await Read<ScheduleMasterItem>(ScheduledMasterItemsFileName))
                .Where(m => string.IsNullOrWhiteSpace(searchText)
                    || (m.Name ?? string.Empty).IndexOf(searchText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderByDescending(m => m.Id);
            return Page(masters, gridSettings);
        }

        /// <summary>Fills the grid's totals and returns its page (PageIndex from 1; no page size: every row).</summary>
        private static List<T> Page<T>(IEnumerable<T> rows, GridSettings gridSettings)
        {
            // The rows are materialised once, so the count and the page come from the same rows.
            var all = rows.ToList();
            // Without grid settings, every row is returned and no totals are written.
            if (gridSettings == null)
                return all;
            gridSettings.TotalRecords = all.Count;
            if (gridSettings.ItemsPerPage <= 0)
            {
                // With no page size, everything is one page, or zero pages when there are no rows.
                gridSettings.TotalPages = all.Count > 0 ? 1 : 0;
                return all;
            }
            // This is ceiling division: 25 rows at 10 per page gives (25 + 9) / 10 = 3 pages.
            gridSettings.TotalPages = (all.Count + gridSettings.ItemsPerPage - 1) / gridSettings.ItemsPerPage;
            // The requested page is clamped into 1..TotalPages and written back: page 7 of 3
            // becomes 3, page 0 becomes 1, and with no rows it becomes 1 and returns an empty
            // page.
            gridSettings.PageIndex = Math.Max(1, Math.Min(gridSettings.PageIndex, Math.Max(1, gridSettings.TotalPages)));
            // Page 3 of 25 rows at 10 per page skips 20 rows and takes the last 5.
            return all.Skip((gridSettings.PageIndex - 1) * gridSettings.ItemsPerPage).Take(gridSettings.ItemsPerPage).ToList();
        }
    }
}
