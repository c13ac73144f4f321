/*
 * Runs a list of data-collection jobs one after another, storing each job's status before and
 * after its run, then tells the notifier once the whole list has ended. A run opens one connection
 * from the job's site collection URL and reads either that site collection or every site
 * collection the provider lists for the tenant. Each site's data is saved as soon as it is read,
 * tagged with the job's id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SKGovernance.Services.BackgroundManager
{
    /// <summary>
    /// Runs data-collection jobs in the scope of one batch (its GovernanceConfigPackage): a job
    /// reads its site collection, or every site collection of the tenant for a tenant-wide or
    /// central-admin job, and stores what it read, replacing the previous run's data.
    /// </summary>
    public class DataUpdater : IDataUpdater
    {
        private readonly GovernanceConfigPackage _governanceConfig;
        private readonly ISqliteManager _store;
        private readonly ISPDataProvider _spDataProvider;

        public DataUpdater(GovernanceConfigPackage governanceConfig, ISqliteManager store, ISPDataProvider spDataProvider)
        {
            _governanceConfig = governanceConfig;
            _store = store;
            _store.CyrenexBaseConfig = governanceConfig;
            _spDataProvider = spDataProvider;
        }

        public INotificationNotifier Notifier { get; set; }

        public async Task RunScheduledJobs(List<ScheduleJobView> jobs)
        {
            foreach (var job in jobs)
            {
                try
                {
                    _governanceConfig?.Logger?.LogInfoMessage($"[RunScheduledJobs] Job {job.Id} ({job.SiteColUrl}) started");
                    job.Status = ScheduledJobStatus.Running;
                    // Saving Running before the read means the store shows the job as Running for
                    // the whole collection.
                    await _store.SaveOrUpdateDataCollectionJobAsync(job, true);

                    await CollectAsync(job);

                    job.Status = ScheduledJobStatus.Scheduled;
                    _governanceConfig?.Logger?.LogInfoMessage($"[RunScheduledJobs] Job {job.Id} completed");
                }
                catch (Exception ex)
                {
                    // Any failure, cancellation included, marks only this job failed; the loop
                    // goes on, so after cancellation each later job with sites fails the same way.
                    job.Status = ScheduledJobStatus.InternalExecutionError;
                    _governanceConfig?.Logger?.LogException(ex, $"[RunScheduledJobs] Job {job.Id} ({job.SiteColUrl}) failed");
                }
                // Sits outside try/catch so both outcomes are saved: Scheduled after success,
                // InternalExecutionError after failure.
                await _store.SaveOrUpdateDataCollectionJobAsync(job, true);
            }
            // Called once per list, even when jobs failed.
            Notifier?.NotifyJobCompledted();
        }

        private async Task CollectAsync(ScheduleJobView job)
        {
            var connection = job.CreateAndGetConnection(job.SiteColUrl);
            var siteUrls = new List<string>();
            // For these jobs SiteColUrl serves only for the connection; the site list comes from
            // the provider.
            if (job.IsEntireTenantSync || job.IsCentralAdmin)
            {
                foreach (Resource site in await _spDataProvider.GetSiteCollectionsAsync(connection))
                    siteUrls.Add(site.Url);
            }
            else
            {
                siteUrls.Add(job.SiteColUrl);
            }

            foreach (var siteUrl in siteUrls)
            {
                // Sites saved before cancellation stay saved.
                _governanceConfig?.CancellationToken.ThrowIfCancellationRequested();
                var data = await _spDataProvider.ReadSiteCollectionAsync(connection, siteUrl);
                data.JobId = job.Id;
                await _store.SaveSiteCollectionDataAsync(data);
            }
        }
    }
}
