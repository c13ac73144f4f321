using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Reads what the site copy options offer from the destination farm (its web application's settings).</summary>
    public class SKPageRequestCalls : SKMigratorBase, ISKPageRequestCalls
    {
        public SKPageRequestCalls(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// The root path first, then each managed path of the connection's web application, so the
        /// copy options pick the first managed path by default. A farm that cannot be reached offers
        /// the root only (the failure is logged).
        /// </summary>
        public List<SiteCollectionPath> GetSiteCollectionPrefixes(string webId, Connection connection)
        {
            var prefixes = new List<SiteCollectionPath> { new SiteCollectionPath { Path = "/" } };
            try
            {
                var server = SharePointServer.At(connection?.RootSiteUrl ?? connection?.SiteUrl);
                lock (server.SyncRoot)
                    prefixes.AddRange(server.ManagedPaths.Select(p => new SiteCollectionPath { Path = "/" + p.Trim('/') + "/" }));
            }
            catch (System.Net.WebException ex)
            {
                OMigrationConfigPackage?.Logger?.LogException(ex, "GetSiteCollectionPrefixes: the destination farm could not be reached.");
            }
            return prefixes;
        }

        /// <summary>The farm's quota templates; none when it cannot be reached (the failure is logged).</summary>
        public List<string> GetSiteQuotaTemplates(Connection connection)
        {
            try
            {
                var server = SharePointServer.At(connection?.RootSiteUrl ?? connection?.SiteUrl);
                lock (server.SyncRoot)
                    return server.QuotaTemplates.ToList();
            }
            catch (System.Net.WebException ex)
            {
                OMigrationConfigPackage?.Logger?.LogException(ex, "GetSiteQuotaTemplates: the destination farm could not be reached.");
                return new List<string>();
            }
        }
    }
}
