using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Copies whole site collections, and personal (OneDrive) sites, into a destination.</summary>
    public interface ISKSiteCollectionMigrator : IDisposable
    {
        /// <summary>
        /// Copies the site collection into the destination web application (or tenant) as a site
        /// collection of the same name under its sites path, with its lists and sub-sites.
        /// </summary>
        Task StartSiteCollectionMigration(Resource sourceSiteCollection, Resource destination);

        /// <summary>Copies each personal site as a sub-site of the destination site.</summary>
        Task MigrateOneDriveSitesAsSubSites(List<Resource> sourceSites, Resource destinationSite);

        /// <summary>Copies each personal site as a personal site collection of the destination web application.</summary>
        Task MigratePersonalSiteCollections(List<Resource> sourceSites, Resource destinationWebApplication);
    }
}
