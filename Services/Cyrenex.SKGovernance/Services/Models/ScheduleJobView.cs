using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>A scheduled data-collection job as the scheduler and the job screens handle it.</summary>
    public class ScheduleJobView : DataCollectionJob
    {
        /// <summary>How the job signs in; Autonomous jobs' credentials are checked before each run.</summary>
        public AuthenticationType AuthenticationType { get; set; }

        /// <summary>Whether the job reads a SharePoint site collection or a Microsoft 365 (Graph) tenant.</summary>
        public ConnectionType ConenctionType { get; set; }

        /// <summary>The stored job (without the view's extras) to save back.</summary>
        public DataCollectionJob GetDataCollectionJob()
        {
            return new DataCollectionJob
            {
                Id = Id,
                SiteColId = SiteColId,
                SiteColUrl = SiteColUrl,
                IsEntireTenantSync = IsEntireTenantSync,
                IsCentralAdmin = IsCentralAdmin,
                IsSoftDelete = IsSoftDelete,
                Status = Status,
                ScheduleInterval = ScheduleInterval,
                IntervalConfiguration = IntervalConfiguration,
                ScheduledDate = ScheduledDate,
                StartsFrom = StartsFrom,
                EndsOn = EndsOn,
                LastRan = LastRan,
                MachineId = MachineId,
                UserId = UserId,
                UserName = UserName
            };
        }

        /// <summary>A SharePoint Online connection to the site collection at siteUrl, which the job reads through.</summary>
        public Connection CreateAndGetConnection(string siteUrl)
        {
            return new Connection { SiteUrl = siteUrl, RootSiteUrl = siteUrl, SPVersion = SharePointVersion.SPO };
        }
    }
}
