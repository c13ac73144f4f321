/*
 * Site browsing contract: asynchronously loads a resource's children over a connection, and
 * returns a Resource given a resource, a connection and a site URL. It carries the same settable
 * factory and config package as IResourceExplorerBase, and adds GetCurrentWebSiteUrl.
 */
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    public interface ISiteExplorerBase
    {
        Task<List<Resource>> LoadChildren(Resource resource, Connection connection, bool canLoadSites = true);
        Task<Resource> GetCurrentWebSiteUrl(Resource resource, Connection connection, string siteUrl);
        IMigrationBaseFactory MigrationBaseFactory { get; set; }
        MigrationConfigPackage MigrationConfig { get; set; }
    }
}
