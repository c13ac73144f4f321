using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.MigrationHistory
{
    /// <summary>
    /// The program's store of migration sessions: each run's report, its transferred-item rows and
    /// its inventory rows, kept so that the report and the recent sessions can be shown again.
    /// </summary>
    public partial interface IMigrationHistoryManager
    {
        /// <summary>The store's own configuration; its logger records the store's failures.</summary>
        CyrenexBaseConfig CyrenexBaseConfig { get; set; }

        Task SaveMigrationReportAsync(MigrationReport report);

        Task UpdateMigrationReportAsync(MigrationReport report, Guid reportId);

        /// <summary>The report with this id, or null.</summary>
        Task<MigrationReport> GetMigrationReportAsync(Guid reportId);

        /// <summary>The last count reports saved, newest first.</summary>
        Task<List<MigrationSessionReport>> GetRecentMigrationSessionsAsync(int count);

        Task SaveTransferredItemDetailsAsync(TransferredItem item);

        Task SaveTransferredItemDetailsAsync(List<TransferredItem> items);

        Task UpdateTransferredItemDetailsAsync(TransferredItem item, Guid itemId);

        Task UpdateTransferredItemDetailsAsync(List<TransferredItem> items);

        /// <summary>The rows of the report with this id that are in this status.</summary>
        Task<List<TransferredItem>> GetAllTransferredItemDetailsAsync(Guid reportId, ItemMigrationStatus status);

        Task SaveInventoryItemDetailsAsync<T>(T item);

        Task SaveInventoryItemDetailsAsync<T>(List<T> items);
    }
}
