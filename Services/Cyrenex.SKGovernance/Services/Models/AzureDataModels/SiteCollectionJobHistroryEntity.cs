using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>One run over one site collection as the Azure table keeps it: PartitionKey the job id, RowKey the run id, SiteColJobId as a Guid string; null times: not started / not ended.</summary>
    public class SiteCollectionJobHistroryEntity : TableEntity
    {
        public string SiteColJobId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}
