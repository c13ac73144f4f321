/*
 * Builds the child nodes of a SharePoint site explorer tree on demand. LoadChildren picks a loader
 * from the connection and the parent node's type. It stores the connection and the URL to query in
 * fields that the private Load helpers read, then turns webs, lists, web applications and site
 * collections from the security manager into Resource nodes. Each public call gets its own
 * disposable security manager from the factory. Exceptions are logged and returned as a single
 * Error node rather than thrown.
 */
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager;
public class SiteExplorerBase : ISiteExplorerBase
{
    public MigrationConfigPackage MigrationConfig
    {
        get; set;
    }
    public IMigrationBaseFactory MigrationBaseFactory
    {
        get; set;
    }
    /// <summary>
    /// URL that the Load helpers query; LoadChildren sets it to the connection's site URL first and
    /// then, for a non-null parent, to that resource's SiteUrl.
    /// </summary>
    string siteUrl;
    Connection connection;

    // A web below the connection's own is a Site node of the tree: it loads its children from its
    // own URL and is asked whether it inherits (a Web node is the connection's web).
    static Resource SiteNode(SKWeb web)
    {
        var resource = web.ToResource();
        resource.NodeType = SharePointSiteObject.Site;
        return resource;
    }

    async Task<List<Resource>> LoadWebAndListsAsync(ISecurityManager securityManager)
    {
        // Sub-webs are added before the lists of siteUrl, so a node's children list sites ahead of
        // lists.
        var webResources = (await securityManager.GetWebs(connection, siteUrl)).Select(SiteNode).ToList();
        var listResources = (await securityManager.GetLists(connection, siteUrl)).Select(l => l.ToResource()).ToList();
        webResources.AddRange(listResources);
        return webResources;
    }

    async Task<List<Resource>> LoadWebsAsync(ISecurityManager securityManager)
    {
        return (await securityManager.GetWebs(connection, siteUrl)).Select(SiteNode).ToList();
    }

    async Task<List<Resource>> LoadWebAppsAsync(ISecurityManager securityManager)
    {
        return (await securityManager.GetWebAppList(connection, siteUrl)).Select(r => r.ToResource()).ToList();
    }

    async Task<List<Resource>> LoadSiteCollectionsAsync(ISecurityManager securityManager, Resource webAppResource)
    {
        var siteListCollections = await securityManager.GetSiteCollectionList(connection, webAppResource);
        var siteCollectionResources = new List<Resource>();

        // Site collections are fetched one at a time; an entry whose site collection is null or
        // has an empty Url is dropped, so the result can be shorter than the list returned above.
        foreach (var siteListCollection in siteListCollections)
        {
            var siteCollection = await securityManager.GetSiteCollection(connection, webAppResource.ID, siteListCollection);
            if (!string.IsNullOrEmpty(siteCollection?.Url))
            {
                siteCollectionResources.Add(siteCollection.ToResource());
            }
        }

        return siteCollectionResources;
    }

    async Task<List<Resource>> LoadOnlineSiteCollectionsAsync(ISecurityManager securityManager)
    {
        return await securityManager.GetOnlineSiteCollection(connection, siteUrl);
    }

    public async Task<List<Resource>> LoadChildren(Resource resource, Connection connection, bool canLoadSites)
    {
        try
        {
            using (var securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
            {
                this.connection = connection;
                siteUrl = connection.SiteUrl;

                // A null parent means the tree root is being built: a central admin connection
                // starts at its web applications, and any other connection starts at its own webs,
                // plus lists when canLoadSites is true.
                if (resource == null && connection.IsCentralAdmin)
                {
                    return await LoadWebAppsAsync(securityManager);
                }
                else if (resource == null)
                {
                    return canLoadSites ? await LoadWebAndListsAsync(securityManager) : await LoadWebsAsync(securityManager);
                }

                // From here on the helpers query the parent node's URL instead of the
                // connection's.
                siteUrl = resource?.SiteUrl;

                if (resource.NodeType == SharePointSiteObject.WebApplication)
                {
                    if (connection.SPVersion == SharePointVersion.Online)
                    {
                        var resources = await LoadOnlineSiteCollectionsAsync(securityManager);
                        // Site collections whose web template is GROUP#0, compared ignoring case,
                        // become Group nodes, which the branch below expands like site
                        // collections.
                        foreach (var item in resources.Where(r => !string.IsNullOrEmpty(r.webTemplateId) && r.webTemplateId.Equals("GROUP#0", StringComparison.InvariantCultureIgnoreCase)).ToList())
                        {
                            item.NodeType = SharePointSiteObject.Group;
                        }

                        var onedriveResources = new List<Resource>();
                        // OneDrive resources are added for the online backup and online migration
                        // modules, or whenever sites are not to be loaded; otherwise this stays
                        // empty and only site collections are returned.
                        if (MigrationConfig.MigrationModule == MigrationModule.BackupOnline || MigrationConfig.MigrationModule == MigrationModule.MigrationOnline || !canLoadSites)
                        {
                            // This query uses the connection's URL, not the web application
                            // node's.
                            onedriveResources = await securityManager.GetOneDriveResources(connection, connection.SiteUrl);
                        }

                        return resources.Concat(onedriveResources).ToList();
                    }
                    else
                    {
                        return await LoadSiteCollectionsAsync(securityManager, resource);
                    }
                }
                else if (resource.NodeType == SharePointSiteObject.SiteCollection || resource.NodeType == SharePointSiteObject.Site || resource.NodeType == SharePointSiteObject.TenantRoot || resource.NodeType == SharePointSiteObject.Group)
                {
                    return canLoadSites ? await LoadWebAndListsAsync(securityManager) : await LoadWebsAsync(securityManager);
                }

                // Any other node type gets no children.
                return new List<Resource>();
            }
        }
        catch (Exception e)
        {
            // The caller receives a list holding one Error node named with the exception message,
            // so it gets a list in every case.
            MigrationConfig.Logger.LogException(e);
            var lists = new List<Resource>();
            var res = new Resource(SharePointSiteObject.Error);
            res.Name = e.Message;
            lists.Add(res);
            return lists;
        }
    }

    public async Task<Resource> GetCurrentWebSiteUrl(Resource resource, Connection connection, string siteUrl)
    {
        try
        {
            using (var securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
            {
                // The security manager fills in the given resource for siteUrl; errors become an
                // Error node carrying the message, as in LoadChildren.
                return await securityManager.FillCurrentWeb(connection, siteUrl, resource);
            }
        }
        catch (Exception e)
        {
            MigrationConfig.Logger.LogException(e);
            return new Resource(SharePointSiteObject.Error) { Name = e.Message };
        }
    }

}
