using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>
    /// Reads a SharePoint site's content for the explorers and dialogs, through the connection and
    /// the run's factory it was made with.
    /// </summary>
    public class SPDataProvider : ISPDataProvider
    {
        protected Connection Connection { get; }

        protected IMigrationBaseFactory MigrationBaseFactory { get; }

        public SPDataProvider(Connection connection, string siteUrl, IMigrationBaseFactory migrationBaseFactory)
        {
            Connection = connection;
            SiteUrl = string.IsNullOrEmpty(siteUrl) ? connection?.SiteUrl : siteUrl;
            MigrationBaseFactory = migrationBaseFactory;
        }

        public string SiteUrl { get; }
    }
}
