using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>A tenant as the governance master table keeps it: PartitionKey the licence key, RowKey the tenant id, the SharePoint version as its int value.</summary>
    public class MasterEntity : TableEntity
    {
        public int SharePointVersion { get; set; }
    }
}
