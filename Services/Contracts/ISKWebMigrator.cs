using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>
    /// Copies webs of the run's source as sub-sites of its destination web
    /// (MigrationConfig.CurrentDestinationWeb), each with its lists and its own sub-sites.
    /// </summary>
    public interface ISKWebMigrator : IDisposable
    {
        /// <summary>Copies the webs the explorer selected (Resource.SiteUrl is the web's URL).</summary>
        Task StartWebMigration(List<Resource> sourceWebs);

        /// <summary>Copies the webs at these URLs (a scheduled job keeps URLs only).</summary>
        Task StartWebMigration(List<string> sourceWebUrls);

        /// <summary>The webs at these URLs through this connection (URLs of webs gone are left out).</summary>
        Task<List<Cyrenex.SPMigrator.SKModels.SharePoint.SKWeb>> GetWebsByUrl(Cyrenex.SPMigrator.Helper.Common.Connection connection, List<string> webUrls);
    }
}
