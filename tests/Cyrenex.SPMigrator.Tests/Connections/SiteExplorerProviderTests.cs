/*
 * Builds a server whose root web has two lists, one sub-web and two webs under /sites and
 * /personal. It then checks how the data provider splits them into sub-webs, lists, site
 * collections of the single web application, and personal sites returned as OneDrive resources.
 */
using System.Linq;
using System.Threading;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Connections
{
    /// <summary>The resource explorers read a site's webs, lists and site collections through the data provider.</summary>
    public class SiteExplorerProviderTests
    {
        private static int _port = 7710;

        [Fact]
        public void ProviderListsSubWebsListsAndSiteCollectionsOfTheServer()
        {
            string baseUrl = $"http://127.0.0.1:{Interlocked.Increment(ref _port)}";
            var sp = SharePointServer.Start(baseUrl);
            try
            {
                var root = sp.FindWeb("/");
                root.AddList("Documents", "Shared Documents", true);
                // False gives a plain list; the lists are expected back library first, in the
                // order they were added.
                root.AddList("Tasks", "Lists/Tasks", false);
                sp.AddWeb("/projects", "Projects");
                sp.AddWeb("/sites/hr", "HR");
                // Only this web is expected among the OneDrive resources, and it is left out of
                // the site collections.
                sp.AddWeb("/personal/ann", "Ann");
                var connection = new Connection { SiteUrl = baseUrl, SPVersion = SharePointVersion.SPO };

                using (var provider = new SPDataProvider(connection, baseUrl, null))
                {
                    // Site collections (/sites, /personal) are not sub-webs of the root web.
                    Assert.Equal(new[] { "Projects" }, provider.GetWebs().Select(w => w.Title));
                    Assert.Equal(new[] { SharePointSiteObject.Library, SharePointSiteObject.List }, provider.GetLists().Select(l => l.SPSiteObject).ToArray());

                    var webApp = provider.GetWebAppList().Single();
                    var collections = provider.GetSiteCollectionList(ModelConverter(webApp));
                    // Site collections are dictionaries read by their "Url" key: the root counts
                    // as one and the personal web does not.
                    Assert.Equal(new[] { baseUrl, baseUrl + "/sites/hr" }, collections.Select(c => c["Url"]));
                    Assert.Equal("HR", provider.GetSiteCollection(webApp.Id, collections[1]).Title);
                    Assert.Equal(new[] { "Ann" }, provider.GetOneDriveResources(connection).Result.Select(r => r.Name));
                }
            }
            finally
            {
                sp.Stop();
            }
        }

        /// <summary>
        /// Inside this class the name ModelConverter binds to this method, so the class of the same
        /// name must be reached through its namespace.
        /// </summary>
        private static Resource ModelConverter(SKModels.SharePoint.SKWebApplication webApp) => Helper.Common.ModelConverter.ToResource(webApp);
    }
}
