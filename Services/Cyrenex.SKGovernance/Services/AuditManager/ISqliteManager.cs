using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SKGovernance.Services.AuditManager
{
    /// <summary>
    /// The local governance store on this machine: the data-collection jobs and what their runs
    /// collected from each site collection.
    /// </summary>
    public partial interface ISqliteManager : IDisposable
    {
        /// <summary>The run the store works for (its logger).</summary>
        CyrenexBaseConfig CyrenexBaseConfig { get; set; }

        Task<List<DataCollectionJob>> GetDataCollectionJobsAsync();

        /// <summary>The jobs in the given state, as the scheduler handles them.</summary>
        Task<List<ScheduleJobView>> GetScheduleJobsAsync(ScheduledJobStatus status);

        /// <summary>Adds the job, or replaces the stored job with its id when isUpdate is set and one exists.</summary>
        Task SaveOrUpdateDataCollectionJobAsync(DataCollectionJob job, bool isUpdate);

        /// <summary>Jobs left in progress (the program stopped during a run) go back to Scheduled.</summary>
        Task MoveInprogressSchedulesToCompleteAsync();

        /// <summary>The data collected for the site collection, when a job that is not deleted covers it; else null.</summary>
        Task<SiteCollectionData> GetActiveSCBySiteColIdAsync(string siteColId);

        /// <summary>The user's governance preference for the connection (whether the job popup shows), or null.</summary>
        Task<UserPreference> GetUserPreference(ConnectionType connectionType, string siteUrl, string loginName);

        /// <summary>The data last collected for the site collection, or null.</summary>
        Task<SiteCollectionData> GetSiteCollectionDataAsync(Guid siteId);

        /// <summary>Replaces the data collected for data.Site.</summary>
        Task SaveSiteCollectionDataAsync(SiteCollectionData data);
    }
}
