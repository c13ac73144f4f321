using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.BackgroundManager;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Newtonsoft.Json;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Governance
{
    /// <summary>
    /// A data-collection job as the job form stores it (scheduled every two hours, on this machine,
    /// its user protected) and as the governance scheduler finds and runs it.
    /// </summary>
    public class ScheduledDataCollectionTests : IDisposable
    {
        private static int _port = 17900;
        private readonly SharePointServer _sp;
        private readonly string _storeFolder = Path.Combine(Path.GetTempPath(), "gov-sched-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _container;

        public ScheduledDataCollectionTests()
        {
            _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            _sp.AddWeb("/sites/ops", "Ops").AddList("Tasks", "Lists/Tasks", false);
            var builder = new ContainerBuilder();
            builder.Register(c => new SqliteManager(_storeFolder)).As<ISqliteManager>();
            builder.RegisterType<SPDataProvider>().As<ISPDataProvider>();
            builder.RegisterType<DataUpdater>().As<IDataUpdater>();
            _container = builder.Build();
        }

        [Fact]
        public async Task ScheduledJobIsFoundByTheSchedulerAndRunOnThisMachine()
        {
            var store = new SqliteManager(_storeFolder);
            var job = new ScheduleJobView
            {
                Id = Guid.NewGuid(),
                SiteColUrl = _sp.BaseUrl + "/sites/ops",
                Status = ScheduledJobStatus.Scheduled,
                ScheduleInterval = GovernanceScheduleInterval.hourly_run,
                IntervalConfiguration = JsonConvert.SerializeObject(new Hourly { Hours = 2, Interval = GovernanceInterval.hour }),
                StartsFrom = DateTime.UtcNow.AddMinutes(-1),
                MachineId = DeviceHelper.GetMachineId(),
                UserName = EncryptionHelper.Encrypt("admin@contoso.com")
            };
            await store.SaveOrUpdateDataCollectionJobAsync(job.GetDataCollectionJob(), false);

            var due = (await store.GetScheduleJobsAsync(ScheduledJobStatus.Scheduled)).Single();
            Assert.Equal(DeviceHelper.MachineId, due.MachineId);
            Assert.Equal("admin@contoso.com", EncryptionHelper.Decrypt(due.UserName));
            Assert.Equal(2, JsonConvert.DeserializeObject<Hourly>(due.IntervalConfiguration).Hours);

            var batch = new GovernanceConfigPackage { Logger = new SKLogger(Guid.NewGuid()) };
            batch.Scope = _container.BeginLifetimeScope(b => b.RegisterInstance(batch));
            due.Status = ScheduledJobStatus.Inprogress;
            due.LastRan = DateTime.UtcNow;
            await batch.GetInstance<IDataUpdater>().RunScheduledJobs(new List<ScheduleJobView> { due });

            Assert.Equal(ScheduledJobStatus.Scheduled, (await store.GetDataCollectionJobsAsync()).Single().Status);
            Assert.NotNull(await store.GetActiveSCBySiteColIdAsync(_sp.FindWeb("/sites/ops").Id.ToString()));
        }

        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
            if (Directory.Exists(_storeFolder))
                Directory.Delete(_storeFolder, true);
        }
    }
}
