using System;
using Autofac;
using Cyrenex.SPMigrator.Helper.Migration;

namespace Cyrenex.SPMigrator.Services.Factory
{
    /// <summary>
    /// Resolves services from the container scope of a run. The program begins a lifetime scope for
    /// each run, registers the run's MigrationConfigPackage in it and resolves this factory there,
    /// so every service the factory gives out works with that run's configuration.
    /// </summary>
    public class MigrationBaseFactory : IMigrationBaseFactory
    {
        private readonly ILifetimeScope _scope;

        public MigrationBaseFactory(ILifetimeScope scope, MigrationConfigPackage migrationConfig)
        {
            _scope = scope ?? throw new ArgumentNullException(nameof(scope));
            MigrationConfig = migrationConfig;
            if (migrationConfig != null && migrationConfig.Scope == null)
                migrationConfig.Scope = scope;
        }

        public MigrationConfigPackage MigrationConfig { get; set; }

        public T GetInstance<T>()
        {
            return _scope.Resolve<T>();
        }
    }
}
