/*
 * Exercises the scheduled-job store in MigrationHistoryManager, rooted in a temp folder unique to
 * each test instance. One test saves a past-due daily job and a current hourly job under one
 * master job, moves expired jobs to completed, and checks that the master job counts as completed
 * only after its last job does. The other test checks that the individual-item query still returns
 * a job flagged as run by a master job.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Scheduling
{
    /// <summary>
    /// The scheduled-job store the scheduling screens read on each tick: expired repeating jobs
    /// move to completed, a master job counts as completed once all its jobs are, and the tick's
    /// list holds a master job's items.
    /// </summary>
    public class ScheduledJobStoreTests : IDisposable
    {
        /// <summary>
        /// Not created here. The store is handed this path, so Dispose deletes the folder only if
        /// it exists.
        /// </summary>
        private readonly string _storeFolder = Path.Combine(Path.GetTempPath(), "sched-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_storeFolder))
                Directory.Delete(_storeFolder, true);
        }

        [Fact]
        public async Task ExpiredJobsCompleteAndMasterJobWaitsForAllItsJobs()
        {
            var store = new MigrationHistoryManager(_storeFolder);
            // EndsOn was yesterday, so this job is expired; the hourly job below ends tomorrow and
            // stays current.
            var expired = new ScheduledItem { Name = "daily", ScheduleInterval = ScheduleInterval.Daily, MigrationStatus = ScheduledMigrationStatus.Scheduled, EndsOn = DateTime.Now.AddDays(-1) };
            var current = new ScheduledItem { Name = "hourly", ScheduleInterval = ScheduleInterval.Hourly, MigrationStatus = ScheduledMigrationStatus.Scheduled, EndsOn = DateTime.Now.AddDays(1) };
            await store.SaveScheduledItemAsync(expired);
            await store.SaveScheduledItemAsync(current);
            int masterId = await store.SaveScheduledMasterItemAsync(new ScheduleMasterItem { Name = "plan", ScheduledItemsIds = { expired.Id, current.Id } });

            // A second manager over the same folder performs the move, so the assertions through
            // store see only what was written to disk.
            await new MigrationHistoryManager(_storeFolder).MoveExpiredJobsToCompleteAsync();

            Assert.Equal(new[] { "daily" }, (await store.GetAllScheduledItemsAsync(ScheduledMigrationStatus.Completed)).Select(i => i.Name));
            // The hourly job is still Scheduled, so the master job is not complete yet.
            Assert.False(await store.IsMasterJobIsCompleted(masterId));
            current.MigrationStatus = ScheduledMigrationStatus.Completed;
            // Once its last job is stored as Completed, the master job reports complete.
            await store.UpdateScheduledItemAsync(current);
            Assert.True(await store.IsMasterJobIsCompleted(masterId));
        }

        [Fact]
        public async Task TickSeesTheItemsAMasterJobLists()
        {
            var store = new MigrationHistoryManager(_storeFolder);
            // IsRunByMasterJob is set. The query below must still return this job when its master
            // job lists it.
            var teamJob = new ScheduledItem { Name = "team : Documents", MigrationModule = MigrationModule.SPToTeams, MigrationStatus = ScheduledMigrationStatus.Scheduled, IsRunByMasterJob = true };
            await store.SaveScheduledItemAsync(teamJob);
            await store.SaveScheduledMasterItemAsync(new ScheduleMasterItem { Name = "plan", MigrationModule = MigrationModule.SPToTeams, ScheduledItemsIds = { teamJob.Id } });

            var due = await store.GetAllIndividualScheduledItemsAsync(ScheduledMigrationStatus.Scheduled);

            Assert.Equal(new[] { teamJob.Id }, due.Select(i => i.Id));
        }
    }
}
