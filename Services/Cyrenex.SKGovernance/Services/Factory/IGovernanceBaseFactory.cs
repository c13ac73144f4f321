using Cyrenex.SPMigrator.Helper.ConfigPackage;

namespace Cyrenex.SKGovernance.Services.Factory
{
    /// <summary>
    /// Gives the governance screens and jobs of one run their services, and the run's configuration.
    /// </summary>
    public interface IGovernanceBaseFactory
    {
        /// <summary>The configuration of the run this factory serves.</summary>
        GovernanceConfigPackage GovernanceConfigPackage { get; set; }

        /// <summary>A new instance of the service T, resolved in the run's scope.</summary>
        T GetInstance<T>();
    }
}
