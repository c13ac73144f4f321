using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.Models.AzureDataModels;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    /// <summary>
    /// Turns the job screens' rows into the records the governance table storage keeps.
    /// </summary>
    public static class ModelViewHelper
    {
        /// <summary>The job as a DataCollection table row (RowKey: the job id; enums as their int values).</summary>
        public static DataCollection GetDataCollectionFromScheduleJobView(ScheduleJobView job)
        {
            return new DataCollection
            {
                PartitionKey = "DataCollection",
                RowKey = job.Id.ToString(),
                SiteColId = job.SiteColId,
                SiteColUrl = job.SiteColUrl,
                IsEntireTenantSync = job.IsEntireTenantSync,
                IsCentralAdmin = job.IsCentralAdmin,
                IsSoftDelete = job.IsSoftDelete,
                Status = (int)job.Status,
                ScheduleInterval = (int)job.ScheduleInterval,
                IntervalConfiguration = job.IntervalConfiguration,
                ScheduledDate = job.ScheduledDate,
                StartsFrom = job.StartsFrom,
                EndsOn = job.EndsOn,
                LastRan = job.LastRan,
                MachineId = job.MachineId,
                UserId = job.UserId,
                UserName = job.UserName
            };
        }
    }
}
