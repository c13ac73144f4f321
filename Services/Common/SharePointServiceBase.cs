using System;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Common
{
    /// <summary>
    /// Base of the services that work on a SharePoint destination: they belong to one run (its
    /// factory and configuration) and send requests to the server at the site URL they are given,
    /// or at the run's destination connection.
    /// </summary>
    public abstract class SharePointServiceBase : IDisposable
    {
        protected SharePointServiceBase(IMigrationBaseFactory migrationBaseFactory)
        {
            MigrationBaseFactory = migrationBaseFactory;
        }

        protected IMigrationBaseFactory MigrationBaseFactory { get; }

        protected MigrationConfigPackage MigrationConfig => MigrationBaseFactory?.MigrationConfig;

        protected ISKLogger Logger => MigrationConfig?.Logger;

        /// <summary>The web at siteUrl on its server (connection defaults to the run's destination).</summary>
        protected SPWeb Web(Connection connection, string siteUrl)
        {
            return Cyrenex.SharePoint.Client.SharePointRequest.Web(connection ?? MigrationConfig?.DestinationConnection, siteUrl);
        }

        public virtual void Dispose()
        {
        }
    }
}
