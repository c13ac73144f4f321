using System;
using System.Collections.Concurrent;
using System.Timers;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls;

namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// Governance data-collection jobs run from the program's start: one scheduler
    /// (GovernanceScheduledHomeViewModel) for the program, with a governance configuration of its
    /// own, reads the scheduled jobs and looks for due ones every minute (its licence check decides
    /// whether any runs); the job screens tell it of new jobs (UpdateGovernanceScheduledJobsMessage).
    /// </summary>
    public partial class AppBootstrapper
    {
        private Timer _governanceScheduler;

        partial void RegisterGovernanceScheduler(ContainerBuilder builder)
        {
            builder.RegisterType<GovernanceScheduledHomeViewModel>().AsSelf().SingleInstance();
        }

        partial void StartGovernanceScheduler()
        {
            var scheduler = _container.Resolve<GovernanceScheduledHomeViewModel>();
            var config = new GovernanceConfigPackage { Id = Guid.NewGuid(), FormDigestInfo = new ConcurrentBag<CyrenexFormDigestInfo>() };
            config.Logger = new SKLogger(config.Id);
            config.Scope = _container.BeginLifetimeScope(builder =>
            {
                builder.RegisterInstance(config);
                builder.RegisterInstance(config).As<CyrenexBaseConfig>();
            });
            scheduler.GovernanceConfig = config;
            scheduler.GovernanceBaseFactory = config.Scope.Resolve<IGovernanceBaseFactory>();
            _ = scheduler.GetScheduledJobsAsync(true);

            _governanceScheduler = new Timer(60 * 1000) { AutoReset = true };
            _governanceScheduler.Elapsed += (sender, e) => Execute.OnUIThread(() => scheduler.Scheduler_Elapsed());
            _governanceScheduler.Start();
        }
    }
}
