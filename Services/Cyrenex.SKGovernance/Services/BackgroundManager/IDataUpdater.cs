using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.Models;

namespace Cyrenex.SKGovernance.Services.BackgroundManager
{
    /// <summary>Runs data-collection jobs: reads their site collections from SharePoint into the local store.</summary>
    public interface IDataUpdater
    {
        /// <summary>Told when a batch of runs has ended.</summary>
        INotificationNotifier Notifier { get; set; }

        /// <summary>Runs the jobs one after another; each ends Scheduled again, or InternalExecutionError when its run failed.</summary>
        Task RunScheduledJobs(List<ScheduleJobView> jobs);
    }
}
