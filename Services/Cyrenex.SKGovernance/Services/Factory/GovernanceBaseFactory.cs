using System;
using Autofac;
using Cyrenex.SPMigrator.Helper.ConfigPackage;

namespace Cyrenex.SKGovernance.Services.Factory
{
    /// <summary>
    /// Resolves the governance services from the container scope of a run. The program begins a
    /// lifetime scope for each run, registers the run's GovernanceConfigPackage in it and resolves
    /// this factory there, so every service it gives out works with that run's configuration.
    /// </summary>
    public class GovernanceBaseFactory : IGovernanceBaseFactory
    {
        private readonly ILifetimeScope _scope;

        public GovernanceBaseFactory(ILifetimeScope scope, GovernanceConfigPackage governanceConfigPackage)
        {
            _scope = scope ?? throw new ArgumentNullException(nameof(scope));
            GovernanceConfigPackage = governanceConfigPackage;
            if (governanceConfigPackage != null && governanceConfigPackage.Scope == null)
                governanceConfigPackage.Scope = scope;
        }

        public GovernanceConfigPackage GovernanceConfigPackage { get; set; }

        public T GetInstance<T>()
        {
            return _scope.Resolve<T>();
        }
    }
}
