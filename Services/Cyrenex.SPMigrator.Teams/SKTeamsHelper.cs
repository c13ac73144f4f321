using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Teams.Contracts;

namespace Cyrenex.SPMigrator.Teams
{
    /// <summary>
    /// The Teams side the Slack chat wizards need before a run: a connection to a tenant site built
    /// from the run's destination connection (SharePoint Online, signed in through its Microsoft 365
    /// accounts, or with its user name and password when one is stored).
    /// </summary>
    public class SKTeamsHelper : ISKTeamsHelper
    {
        private readonly IMigrationBaseFactory _migrationBaseFactory;

        public SKTeamsHelper(IMigrationBaseFactory migrationBaseFactory)
        {
            _migrationBaseFactory = migrationBaseFactory;
        }

        public async Task<Connection> FillAndGetConnection(string siteUrl)
        {
            var config = _migrationBaseFactory.MigrationConfig;
            var destination = config?.DestinationConnection;
            var connection = new Connection
            {
                AuthenticationType = destination?.Credentials == null ? AuthenticationType.OAuth : AuthenticationType.UserNamePassword,
                Credentials = destination?.Credentials,
                Domain = SKHelper.GetDomianUrl(siteUrl),
                Id = Guid.NewGuid().ToString(),
                IsAccessTokenAuth = true,
                SiteUrl = siteUrl,
                RootSiteUrl = siteUrl,
                SharePointVersion = SharePointVersion.SPO.ToString(),
                SPVersion = SharePointVersion.SPO,
                SiteName = siteUrl,
                MicrosoftConnections = new List<MicrosoftConnection>(destination?.MicrosoftConnections ?? new List<MicrosoftConnection>()),
                Cookies = destination?.Cookies
            };
            using (var client = new SKClient(connection, siteUrl, config))
            {
                var result = await Task.Run(() => client.GetSiteAndWeb());
                if (result?.Item2 != null)
                    connection.SiteName = result.Item2.Name;
            }
            return connection;
        }

        public void Dispose()
        {
        }
    }
}
