using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>A site collection of a data-collection job as the Azure table keeps it: PartitionKey the job id, RowKey the site collection id; a null sync date means never synced.</summary>
    public class SiteCollectionEntity : TableEntity
    {
        public string Url { get; set; }
        public DateTime? LastSyncDate { get; set; }
        public DateTime? LastSyncTime { get; set; }
        public Guid LastSyncedJobHistoryId { get; set; }
    }
}
