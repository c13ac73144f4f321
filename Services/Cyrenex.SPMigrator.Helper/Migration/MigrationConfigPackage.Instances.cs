using Autofac;

namespace Cyrenex.SPMigrator.Helper.Migration
{
    public partial class MigrationConfigPackage
    {
        /// <summary>A new instance of the service T, resolved in the run's scope (the screen's, holding this configuration).</summary>
        public T GetInstance<T>()
        {
            return Scope.Resolve<T>();
        }
    }
}
