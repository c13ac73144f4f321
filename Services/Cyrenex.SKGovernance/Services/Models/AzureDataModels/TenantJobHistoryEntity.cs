using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>One run of a tenant-wide job as the Azure table keeps it: PartitionKey the job id, RowKey the run id; null times: not started / not ended.</summary>
    public class TenantJobHistoryEntity : TableEntity
    {
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}
