using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace Cyrenex.SKGovernance.Services.Models.AzureDataModels
{
    /// <summary>A data-collection job as the governance Azure table keeps it (RowKey: the job id); read as a DataCollectionJob. Status and ScheduleInterval are stored as their int values.</summary>
    public class DataCollection : TableEntity
    {
        public string SiteColId { get; set; }
        public string SiteColUrl { get; set; }
        public bool IsEntireTenantSync { get; set; }
        public bool IsCentralAdmin { get; set; }
        public bool IsSoftDelete { get; set; }
        public int Status { get; set; }
        public int ScheduleInterval { get; set; }
        public string IntervalConfiguration { get; set; }
        public DateTime ScheduledDate { get; set; }
        public DateTime StartsFrom { get; set; }
        public DateTime EndsOn { get; set; }
        public DateTime LastRan { get; set; }
        public string MachineId { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
    }
}
