/*
 * Reads and writes the governance tables in Azure table storage through one CloudTableClient built
 * from the connection string setting. Each public call first gets its table through GetTableAsync,
 * which creates the table when it is absent. Reads go through QueryAsync, which gathers every
 * result page. Jobs are written with insert-or-replace and read back in full. A user preference is
 * looked up by login name on the server, then by connection type and site URL in memory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.Models.AzureDataModels;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.TableStorage
{
    /// <summary>
    /// Keeps the governance tables in the table storage SKConstant.GovernanceTableStorageConnectionString
    /// names (a setting; by default the development storage on this machine): DataCollection (PartitionKey
    /// "DataCollection", RowKey the job id) and UserPreference (PartitionKey the login name).
    /// </summary>
    public class TableStorageContract : ITableStorageContract
    {
        /// <summary>
        /// Also the PartitionKey a job gets when it is saved without one.
        /// </summary>
        public const string DataCollectionTable = "DataCollection";
        public const string UserPreferenceTable = "UserPreference";

        private readonly CloudTableClient _client;

        public TableStorageContract()
        {
            // The connection string is parsed here, so a malformed setting throws when the
            // contract is built.
            _client = CloudStorageAccount.Parse(SKConstant.GovernanceTableStorageConnectionString).CreateCloudTableClient();
        }

        public CyrenexBaseConfig CyrenexBaseConfig { get; set; }

        private async Task<CloudTable> GetTableAsync(string name)
        {
            var table = _client.GetTableReference(name);
            // Every call asks for the table to be created if absent, so a table appears on first
            // use and each later call costs one extra request.
            await table.CreateIfNotExistsAsync();
            return table;
        }

        private static async Task<List<T>> QueryAsync<T>(CloudTable table, TableQuery<T> query) where T : ITableEntity, new()
        {
            var rows = new List<T>();
            // Each segment's continuation token asks for the next page, and a null token ends the
            // loop, so all pages are gathered.
            TableContinuationToken token = null;
            do
            {
                var segment = await table.ExecuteQuerySegmentedAsync(query, token);
                rows.AddRange(segment.Results);
                token = segment.ContinuationToken;
            } while (token != null);
            return rows;
        }

        public async Task<List<DataCollection>> GetDataCollectionJobsAsync()
        {
            var table = await GetTableAsync(DataCollectionTable);
            // The query has no filter, so jobs in every partition are returned, not only those in
            // the DataCollection partition.
            return await QueryAsync(table, new TableQuery<DataCollection>());
        }

        public async Task SaveDataCollection(DataCollection job)
        {
            // A job without a PartitionKey gets "DataCollection"; a PartitionKey set by the caller
            // is kept.
            if (string.IsNullOrEmpty(job.PartitionKey))
                job.PartitionKey = DataCollectionTable;
            var table = await GetTableAsync(DataCollectionTable);
            // InsertOrReplace overwrites the whole stored entity with the same PartitionKey and
            // RowKey; it does not merge with the stored properties.
            await table.ExecuteAsync(TableOperation.InsertOrReplace(job));
        }

        public UserPreferenceModel GetUserPreference(ConnectionType connectionType, string siteUrl, string loginName)
        {
            // Runs the asynchronous calls to completion on the calling thread.
            var table = GetTableAsync(UserPreferenceTable).GetAwaiter().GetResult();
            // The server filters on PartitionKey equal to the login name; a null login name looks
            // in the empty partition.
            var query = new TableQuery<UserPreferenceModel>().Where(
                TableQuery.GenerateFilterCondition(nameof(ITableEntity.PartitionKey), QueryComparisons.Equal, loginName ?? string.Empty));
            // Then, in memory, the first row whose ConenctionType equals the enum's number and
            // whose SiteUrl matches with case ignored is returned. Null and empty site URLs match
            // each other, and no match gives null.
            return QueryAsync(table, query).GetAwaiter().GetResult()
                .FirstOrDefault(p => p.ConenctionType == (int)connectionType && string.Equals(p.SiteUrl ?? string.Empty, siteUrl ?? string.Empty, System.StringComparison.OrdinalIgnoreCase));
        }

        public void Dispose()
        {
        }
    }
}
