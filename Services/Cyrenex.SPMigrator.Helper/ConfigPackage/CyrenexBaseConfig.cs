using System;
using System.Threading;
using Autofac;
using Cyrenex.SPMigrator.Helper.Logger;

namespace Cyrenex.SPMigrator.Helper.ConfigPackage
{
    /// <summary>
    /// What every run (migration, report, scheduled job) carries: its id, its logger, the token
    /// that cancels it and the container scope its services are resolved from. A scheduled job stores
    /// the id only: the screen that reads the job back gives it a logger, cancellation and scope of its own.
    /// </summary>
    public class CyrenexBaseConfig
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        [Newtonsoft.Json.JsonIgnore]
        public ISKLogger Logger { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public CancellationToken CancellationToken { get; set; }

        /// <summary>The source of CancellationToken; cancelling it stops the run.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public CancellationTokenSource cts { get; set; }

        /// <summary>The lifetime scope, begun for this run, that its factory resolves services from.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ILifetimeScope Scope { get; set; }

        /// <summary>
        /// This run as a migration run: itself when it is one; else a migration package for the
        /// governance module sharing this run's id, logger and cancellation.
        /// </summary>
        public Cyrenex.SPMigrator.Helper.Migration.MigrationConfigPackage GetMigrationConfigPackage()
        {
            return this as Cyrenex.SPMigrator.Helper.Migration.MigrationConfigPackage
                   ?? new Cyrenex.SPMigrator.Helper.Migration.MigrationConfigPackage
                   {
                       Id = Id,
                       Logger = Logger,
                       CancellationToken = CancellationToken,
                       cts = cts,
                       Scope = Scope,
                       MigrationModule = SKModels.MigrationModule.Governance
                   };
        }
    }
}
