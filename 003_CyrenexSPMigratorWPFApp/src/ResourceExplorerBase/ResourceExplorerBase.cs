/*
 * Builds the child nodes of a SharePoint resource tree: given a parent resource, or null for the
 * root, and a connection, LoadChildren picks the level to fetch and returns it as Resource
 * objects. That level is web applications, site collections, online site collections plus OneDrive
 * resources, or webs and lists. Every level is read through an ISPDataProvider made by the factory
 * delegate, and the private Load helpers run the blocking provider calls with Task.Run.
 * MigrationConfig must be set before LoadChildren runs, because its logger and migration module
 * are read there. Failures come back as a one-item list holding an error node instead of as an
 * exception.
 */
namespace Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase
{
    using Cyrenex.SharePoint.Client;
    using Cyrenex.SPMigrator.Helper.Common;
    using Cyrenex.SPMigrator.Helper.Migration;
    using Cyrenex.SPMigrator.Services;
    using Cyrenex.SPMigrator.Services.Contracts;
    using Cyrenex.SPMigrator.Services.Factory;
    using Cyrenex.SPMigrator.Services.SharePoint;
    using Cyrenex.SPMigrator.SKModels;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// A resource browser to load child SharePoint resources.
    /// </summary>
    public class ResourceExplorerBase : IResourceExplorerBase
    {
        /// <summary>
        /// Gets or sets MigrationConfig.
        /// </summary>
        public MigrationConfigPackage MigrationConfig { get; set; }

        /// <summary>
        ///  Gets or sets migration base factory.
        /// </summary>
        public IMigrationBaseFactory MigrationBaseFactory { get; set; }

        /// <summary>
        /// Every provider that LoadChildren opens is built through this delegate, binding it to a
        /// connection and a site URL. Construction is decided here alone.
        /// </summary>
        private Func<Connection, string, IMigrationBaseFactory, ISPDataProvider> _spContentFactory = new Func<Connection, string, IMigrationBaseFactory, ISPDataProvider>((connection, siteurl, migrationBaseFactory) =>
        {
            return new SPDataProvider(connection, siteurl, migrationBaseFactory);
        });

        private async Task<List<SKModels.Resource>> LoadWebAndListsAsync(ISPDataProvider manager)
        {
            // Loading the webs and then the lists.
            List<SKModels.Resource> webResources = await Task.Run(() => manager.GetWebs().Select(w => w.ToResource()).ToList());
            // Lists are appended after the webs, so in the combined result all webs come before
            // all lists. The two fetches run one after the other.
            List<SKModels.Resource> listResources = await Task.Run(() => manager.GetLists().Select(l => l.ToResource()).ToList());
            webResources.AddRange(listResources);
            return webResources;
        }

        private async Task<List<SKModels.Resource>> LoadWebsAsync(ISPDataProvider manager)
        {
            // Loading the Webs.
            return await Task.Run(() => manager.GetWebs().Select(w => w.ToResource()).ToList());
        }

        private async Task<List<SKModels.Resource>> LoadWebAppsAsync(ISPDataProvider manager)
        {
            // Loading the web applications.
            return await Task.Run(() => manager.GetWebAppList().Select(r => r.ToResource()).ToList());
        }

        /// <summary>
        /// Each entry from GetSiteCollectionList costs one more awaited GetSiteCollection call,
        /// made in sequence.
        /// </summary>
        private async Task<List<SKModels.Resource>> LoadSiteCollectionsAsync(ISPDataProvider manager, SKModels.Resource webAppResource)
        {
            // Loading the site collections.
            List<NameValueCollection> siteListCollections = await Task.Run(() => manager.GetSiteCollectionList(webAppResource));
            var siteCollectionResources = new List<SKModels.Resource>();
            foreach (var siteListCollection in siteListCollections)
            {
                var siteCollection = await Task.Run(() => manager.GetSiteCollection(webAppResource.ID, siteListCollection));
                // Entries whose site collection is null or has an empty Url are dropped. For
                // example, three entries with one empty Url yield two resources.
                if (!string.IsNullOrEmpty(siteCollection?.Url))
                {
                    siteCollectionResources.Add(siteCollection.ToResource());
                }
            }

            return siteCollectionResources;
        }

        /// <summary>
        /// The provider's result is returned as is, with no ToResource conversion, unlike the other
        /// helpers.
        /// </summary>
        private async Task<List<SKModels.Resource>> LoadOnlineSiteCollectionsAsync(ISPDataProvider manager)
        {
            // Loading the online site collections.
            var siteCollectionResources = await Task.Run(() => manager.GetOnlineSiteCollection());
            return siteCollectionResources;
        }

        /// <summary>
        /// Loads the given resource child nodes.
        /// </summary>
        /// <param name="resource">Current resource node.</param>
        /// <param name="connection">the connection object.</param>
        /// <param name="canLoadSites">If true, Load child web and lists; else childs to load only webs.</param>
        /// <returns>List of child resource object.</returns>
        public async Task<List<SKModels.Resource>> LoadChildren(SKModels.Resource resource, Connection connection, bool canLoadSites)
        {
            try
            {
                // The version lookup runs against connection.SiteUrl before any provider is
                // created. An exception it raises ends in the catch below and becomes an error
                // node.
                using (var rpc = new SKRemoteCall(connection, MigrationConfig))
                {
                    var ver = rpc.GetSharePointVersion(connection.SiteUrl, false);
                }

                // This provider is bound to the connection's own site URL and serves only root
                // requests. It is disposed when the block exits, including on the early returns.
                using (ISPDataProvider skContent = _spContentFactory(connection, connection.SiteUrl, MigrationBaseFactory))
                {
                    // A null resource means the tree root. A central admin connection gets its web
                    // applications, and any other connection gets root webs, plus lists when
                    // canLoadSites is true.
                    if (resource == null && connection.IsCentralAdmin)
                    {
                        // Loading the Root web application.
                        return await LoadWebAppsAsync(skContent);
                    }
                    else if (resource == null)
                    {
                        List<SKModels.Resource> resources;
                        // Loading the root web and lists.
                        if (canLoadSites)
                            resources = await LoadWebAndListsAsync(skContent);
                        else
                            resources = await LoadWebsAsync(skContent);
                        return resources;
                    }
                }

                // Reached only with a non-null resource, because both null branches above return.
                // This provider uses the resource's own SiteUrl.
                using (ISPDataProvider client = _spContentFactory(connection, resource.SiteUrl, MigrationBaseFactory))
                {
                    if (resource.NodeType == SharePointSiteObject.SPWebApplication)
                    {
                        // A web application node on SharePoint Online is expanded into the
                        // tenant's site collections instead of going through the on-premises
                        // lookup below.
                        if (connection.SPVersion == SharePointVersion.SPOnline)
                        {
                            List<SKModels.Resource> resources;

                            //gets the site collections from online tenant
                            resources = await LoadOnlineSiteCollectionsAsync(client);

                            //override node type to O365 group if template id is GROUP#0
                            foreach (var groupSite in resources.Where(r => !string.IsNullOrEmpty(r.webTemplateId) && r.webTemplateId.Equals("GROUP#0", System.StringComparison.InvariantCultureIgnoreCase)).ToList())
                            {
                                // Sites whose template is GROUP#0, compared case-insensitively,
                                // are retagged as O365Group. That type passes the expansion check
                                // below when such a node is opened later.
                                groupSite.NodeType = SharePointSiteObject.O365Group;
                            }

                            //gets the onedriveResources resources
                            List<SKModels.Resource> onedriveResources = new List<SKModels.Resource>();
                            // OneDrive resources are fetched when canLoadSites is false, or when
                            // the migration module is one accepted by CanGetOneDriveResources.
                            // Otherwise the list stays empty.
                            if (!canLoadSites || CanGetOneDriveResources())
                            {
                                // This third provider is bound to connection.SiteUrl, not to the
                                // web application's SiteUrl.
                                using (ISPDataProvider skcontent = _spContentFactory(connection, connection.SiteUrl, MigrationBaseFactory))
                                {
                                    onedriveResources = await skcontent.GetOneDriveResources(connection);
                                }
                            }

                            // Site collections come first, followed by the OneDrive resources.
                            return resources.Concat(onedriveResources).ToList();
                        }

                        //gets the site collections
                        {
                            // On premises, the web application resource itself is passed on, so
                            // its ID keys each site collection lookup.
                            return await LoadSiteCollectionsAsync(client, resource);
                        }
                    }

                    //cases to allow load childs
                    if (((resource.NodeType == SharePointSiteObject.Site)
                        || (resource.NodeType == SharePointSiteObject.Web)
                        || (resource.NodeType == SharePointSiteObject.O365SiteChannel))
                        || (resource.NodeType == SharePointSiteObject.O365Group))
                    {
                        // Only Site, Web, O365SiteChannel and O365Group nodes reach this point.
                        // canLoadSites chooses between webs with lists and webs alone.
                        List<SKModels.Resource> resources;
                        if (canLoadSites)
                            resources = await LoadWebAndListsAsync(client);
                        else
                            resources = await LoadWebsAsync(client);
                        return resources;
                    }
                    else
                    {
                        // Any other node type, such as a list node, has no children, and an empty
                        // list is returned rather than null.
                        return new List<SKModels.Resource>();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from the version lookup, the providers or the loads are logged here. The
                // caller then gets one node of type None whose Name carries the exception message.
                MigrationConfig.Logger.LogException(e, "");
                var lists = new List<SKModels.Resource>();
                var res = new SKModels.Resource(SharePointSiteObject.None) { Name = e.Message };
                lists.Add(res);
                return lists;
            }
        }

        /// <summary>
        /// Returns true for nine of the migration modules and false for any other value, including
        /// modules added later.
        /// </summary>
        private bool CanGetOneDriveResources()
        {
            switch (MigrationConfig.MigrationModule)
            {
                case MigrationModule.SharePointOnline:
                case MigrationModule.SharePoint:
                case MigrationModule.Exchange:
                case MigrationModule.OneDriveForBusiness:
                case MigrationModule.M365Transform:
                case MigrationModule.YammerGroups:
                case MigrationModule.DLGroups:
                case MigrationModule.GroupSite:
                case MigrationModule.Teams:
                    return true;

                default:
                    return false;
            }
        }
    }
}
