using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>A governance schedule as the Azure table keeps it: RowKey the schedule id, PartitionKey its name, the interval as its int value.</summary>
    public class ScheduleConfigInfoModel : TableEntity
    {
        public int ScheduleInterval { get; set; }
    }
}
