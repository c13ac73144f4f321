using Cyrenex.SPMigrator.Helper.Migration;

namespace Cyrenex.SPMigrator.Services.Factory
{
    /// <summary>
    /// Gives the migrators and screens of one run their services, and the run's configuration.
    /// </summary>
    public interface IMigrationBaseFactory
    {
        /// <summary>The configuration of the run this factory serves.</summary>
        MigrationConfigPackage MigrationConfig { get; set; }

        /// <summary>A new instance of the service T, resolved in the run's scope.</summary>
        T GetInstance<T>();
    }
}
