using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SKGovernance.Services.SPHelper
{
    /// <summary>
    /// Reads what governance needs from SharePoint through a connection: the site collections it
    /// reaches, and everything a data-collection job collects from one of them.
    /// </summary>
    public interface ISPDataProvider : IDisposable
    {
        /// <summary>The site collection the connection was made to (ID is the site collection's id).</summary>
        Task<Resource> GetSite(Connection connection, int retryCount);

        /// <summary>Every site collection of the tenant (server) the connection reaches.</summary>
        Task<List<Resource>> GetSiteCollectionsAsync(Connection connection);

        /// <summary>
        /// Reads the site collection at siteColUrl: its webs, lists and libraries with their items,
        /// users, groups and unique permissions.
        /// </summary>
        Task<SiteCollectionData> ReadSiteCollectionAsync(Connection connection, string siteColUrl);
    }
}
