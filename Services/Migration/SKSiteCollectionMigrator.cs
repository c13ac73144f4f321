using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// Copies site collections: each becomes the root web of a new site collection under a managed
    /// path of the destination web application (the site collection prefix the copy options chose,
    /// "sites" when none; "personal" for personal sites), or a sub-site of a destination site, and
    /// is copied there by the web migrator with its lists and sub-sites.
    /// </summary>
    public class SKSiteCollectionMigrator : SKMigratorBase, ISKSiteCollectionMigrator
    {
        public SKSiteCollectionMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task StartSiteCollectionMigration(Resource sourceSiteCollection, Resource destination)
        {
            string prefix = OMigrationConfigPackage.Template?.ListCopyOption?.SiteCollectionUrlPrefix?.Path?.Trim('/') ?? "sites";
            return MigrateUnder(new List<Resource> { sourceSiteCollection }, WebApplicationUrl(destination) + (prefix.Length == 0 ? string.Empty : "/" + prefix));
        }

        public Task MigrateOneDriveSitesAsSubSites(List<Resource> sourceSites, Resource destinationSite)
        {
            return MigrateUnder(sourceSites, (destinationSite.SiteUrl ?? destinationSite.Url).TrimEnd('/'));
        }

        public Task MigratePersonalSiteCollections(List<Resource> sourceSites, Resource destinationWebApplication)
        {
            return MigrateUnder(sourceSites, WebApplicationUrl(destinationWebApplication) + "/personal");
        }

        /// <summary>Copies each site as a web named like it directly under parentUrl (a site or a managed path).</summary>
        private async Task MigrateUnder(List<Resource> sourceSites, string parentUrl)
        {
            var config = OMigrationConfigPackage;
            var saved = config.CurrentDestinationWeb;
            try
            {
                config.CurrentDestinationWeb = new SKWebInfo(parentUrl, saved?.SiteName, saved?.WebId);
                using (var webMigrator = MigrationBaseFactory.GetInstance<ISKWebMigrator>())
                    await webMigrator.StartWebMigration(sourceSites);
            }
            finally
            {
                config.CurrentDestinationWeb = saved;
            }
        }

        /// <summary>The address (scheme, host, port) of the web application a resource is on.</summary>
        private static string WebApplicationUrl(Resource resource)
        {
            var uri = new Uri(resource.SiteUrl ?? resource.Url);
            return uri.GetLeftPart(UriPartial.Authority);
        }
    }
}
