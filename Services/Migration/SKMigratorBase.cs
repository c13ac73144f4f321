using System;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Factory;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// Base of the migrators: it keeps the factory they get their services from, the run's
    /// configuration that factory carries, and the helper that fills report rows.
    /// </summary>
    public abstract class SKMigratorBase : IDisposable
    {
        protected SKMigratorBase(IMigrationBaseFactory migrationBaseFactory)
        {
            MigrationBaseFactory = migrationBaseFactory ?? throw new ArgumentNullException(nameof(migrationBaseFactory));
            OMigrationConfigPackage = migrationBaseFactory.MigrationConfig;
            MigrationHelper = migrationBaseFactory.GetInstance<ISKMigrationHelper>();
        }

        public IMigrationBaseFactory MigrationBaseFactory { get; }

        public MigrationConfigPackage OMigrationConfigPackage { get; }

        public ISKMigrationHelper MigrationHelper { get; }

        /// <summary>
        /// The SharePoint permission level that grants what an Alfresco role grants. Site roles
        /// and plain roles map alike (SiteManager and Manager both to Full Control); an unknown or
        /// missing role gets the least, View Only. Matching is case-sensitive, as Alfresco's is.
        /// </summary>
        protected string GetSPPermissionLevelByAlfrescoName(string alfrescoRole)
        {
            switch (alfrescoRole)
            {
                case "SiteManager":
                case "Manager":
                case "Coordinator":
                case "SiteCoordinator":
                    return "Full Control";
                case "SiteCollaborator":
                case "Collaborator":
                case "SiteEditor":
                case "Editor":
                    return "Edit";
                case "SiteContributor":
                case "Contributor":
                    return "Contribute";
                case "SiteConsumer":
                case "Consumer":
                    return "Read";
                default:
                    return "View Only";
            }
        }

        /// <summary>
        /// An action that failed as a whole (it could not start or go on, as opposed to one item's
        /// failure, which its report row holds): the screen following the run (the config's
        /// Notifier) shows the failure dialog. A cancelled run is no failure.
        /// </summary>
        internal static void NotifyRunFailed(MigrationConfigPackage config, string action, Exception ex)
        {
            if (ex is OperationCanceledException)
                return;
            config?.Notifier?.MigrationExceptionCaught(new GenericExceptionEventArgs { Title = action + " failed", Message = ex.GetExceptionMessage() });
        }

        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
