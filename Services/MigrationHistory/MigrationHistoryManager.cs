using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.MigrationHistory
{
    /// <summary>
    /// Keeps the migration history as JSON files in the program's local store
    /// (AppData\Cyrenex\MigrationHistory): MigrationReports.json holds the reports,
    /// TransferredItems.json the report rows (each row names its report by SessionId) and
    /// InventoryItems.json the inventory rows. A missing file is an empty list.
    /// </summary>
    public partial class MigrationHistoryManager : IMigrationHistoryManager
    {
        private const string ReportsFileName = "MigrationReports.json";
        private const string TransferredItemsFileName = "TransferredItems.json";
        private const string InventoryItemsFileName = "InventoryItems.json";

        private readonly string _storeFolderPath;

        // One read-modify-write at a time: the report writers of several tabs run at once.
        private readonly SemaphoreSlim _storeLock = new SemaphoreSlim(1, 1);

        public MigrationHistoryManager()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyrenex", "MigrationHistory"))
        {
        }

        public MigrationHistoryManager(string storeFolderPath)
        {
            _storeFolderPath = storeFolderPath;
            CyrenexBaseConfig = new CyrenexBaseConfig { Logger = new SKLogger(Guid.NewGuid()) };
        }

        public CyrenexBaseConfig CyrenexBaseConfig { get; set; }

        public Task SaveMigrationReportAsync(MigrationReport report)
        {
            return Change<MigrationReport>(ReportsFileName, reports => reports.Add(report));
        }

        /// <summary>Replaces the report with this id; a report not saved before is added.</summary>
        public Task UpdateMigrationReportAsync(MigrationReport report, Guid reportId)
        {
            return Change<MigrationReport>(ReportsFileName, reports => Replace(reports, r => r.Id == reportId, report));
        }

        public async Task<MigrationReport> GetMigrationReportAsync(Guid reportId)
        {
            return (await Read<MigrationReport>(ReportsFileName)).FirstOrDefault(r => r.Id == reportId);
        }

        /// <summary>Reports are kept in the order they were first saved, so the newest are at the end.</summary>
        public async Task<List<MigrationSessionReport>> GetRecentMigrationSessionsAsync(int count)
        {
            var sessions = await Read<MigrationSessionReport>(ReportsFileName);
            return Enumerable.Reverse(sessions).Take(Math.Max(0, count)).ToList();
        }

        public Task SaveTransferredItemDetailsAsync(TransferredItem item)
        {
            return SaveTransferredItemDetailsAsync(new List<TransferredItem> { item });
        }

        public Task SaveTransferredItemDetailsAsync(List<TransferredItem> items)
        {
            return Change<TransferredItem>(TransferredItemsFileName, rows => rows.AddRange(items.Where(i => i != null)));
        }

        /// <summary>Replaces the row with this id; a row not saved before is added.</summary>
        public Task UpdateTransferredItemDetailsAsync(TransferredItem item, Guid itemId)
        {
            return Change<TransferredItem>(TransferredItemsFileName, rows => Replace(rows, r => r.ItemId == itemId, item));
        }

        public Task UpdateTransferredItemDetailsAsync(List<TransferredItem> items)
        {
            return Change<TransferredItem>(TransferredItemsFileName, rows =>
            {
                foreach (var item in items.Where(i => i != null))
                    Replace(rows, r => r.ItemId == item.ItemId, item);
            });
        }

        public async Task<List<TransferredItem>> GetAllTransferredItemDetailsAsync(Guid reportId, ItemMigrationStatus status)
        {
            return (await Read<TransferredItem>(TransferredItemsFileName))
                .Where(r => r.SessionId == reportId && r.Status == status)
                .ToList();
        }

        public Task SaveInventoryItemDetailsAsync<T>(T item)
        {
            return SaveInventoryItemDetailsAsync(new List<T> { item });
        }

        /// <summary>Inventory rows of every kind share one file, each kept as the JSON of its object.</summary>
        public Task SaveInventoryItemDetailsAsync<T>(List<T> items)
        {
            return Change<JObject>(InventoryItemsFileName, rows => rows.AddRange(items.Where(i => i != null).Select(i => JObject.FromObject(i))));
        }

        private static void Replace<T>(List<T> list, Func<T, bool> match, T value)
        {
            var index = list.FindIndex(x => match(x));
            if (index >= 0)
                list[index] = value;
            else
                list.Add(value);
        }

        private async Task<List<T>> Read<T>(string fileName)
        {
            await _storeLock.WaitAsync();
            try
            {
                return ReadFile<T>(fileName);
            }
            finally
            {
                _storeLock.Release();
            }
        }

        private async Task Change<T>(string fileName, Action<List<T>> change)
        {
            await _storeLock.WaitAsync();
            try
            {
                var list = ReadFile<T>(fileName);
                change(list);
                Directory.CreateDirectory(_storeFolderPath);
                File.WriteAllText(Path.Combine(_storeFolderPath, fileName), JsonConvert.SerializeObject(list, Formatting.Indented));
            }
            finally
            {
                _storeLock.Release();
            }
        }

        private List<T> ReadFile<T>(string fileName)
        {
            var path = Path.Combine(_storeFolderPath, fileName);
            if (!File.Exists(path))
                return new List<T>();
            return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path)) ?? new List<T>();
        }
    }
}
