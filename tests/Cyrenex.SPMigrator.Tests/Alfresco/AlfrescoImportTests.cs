using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlfrescoHost;
using Autofac;
using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Connectors.Contracts.Alfresco;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Alfresco
{
    /// <summary>
    /// The Alfresco to SharePoint copy as its screen runs it: the explorer's listing through the
    /// repository's REST API (IAlfrescoService.GetNodeChildrens), then IAlfrescoContentMigrator,
    /// against the Alfresco and SharePoint stand-ins.
    /// </summary>
    public class AlfrescoImportTests : IDisposable
    {
        /// <summary>
        /// Shared by every instance: each constructor reserves two ports at once with
        /// Interlocked.Add, which returns the new total. The first test gets 13402 for SharePoint
        /// and 13403 for Alfresco, the next 13404 and 13405, so no two tests reuse a listener
        /// address.
        /// </summary>
        private static int _port = 13400;
        private readonly SharePointServer _sp;
        private readonly AlfrescoServer _alfresco;
        private readonly IContainer _container;
        private readonly MigrationConfigPackage _config;
        private readonly IMigrationBaseFactory _factory;
        private readonly AlfrescoNode _library;

        public AlfrescoImportTests()
        {
            int port = Interlocked.Add(ref _port, 2);
            _sp = SharePointServer.Start($"http://127.0.0.1:{port}");
            _alfresco = AlfrescoServer.Start($"http://127.0.0.1:{port + 1}/alfresco");
            // Sites, hr and documentLibrary form the path the first test walks down by name and
            // expects back, as "/Company Home/Sites/hr/documentLibrary", in the picked folder's
            // Path; hr carries the site node type st:site.
            var sites = _alfresco.AddFolder(_alfresco.CompanyHome, "Sites");
            sites.Title = "Sites";
            var site = _alfresco.AddFolder(sites, "hr");
            site.NodeType = "st:site";
            _library = _alfresco.AddFolder(site, "documentLibrary");

            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            _config = new MigrationConfigPackage
            {
                MigrationModule = MigrationModule.Alfresco,
                Logger = new SKLogger(Guid.NewGuid()),
                DestinationConnection = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 },
                CurrentDestinationWeb = new SKWebInfo { SiteUrl = _sp.BaseUrl, SiteName = "Root", WebId = _sp.Webs[0].Id.ToString() },
                AlfrescoConnection = new AlfrescoConnection { SiteUrl = _alfresco.BaseUrl },
                Template = new SKMigrationTemplate { ListCopyOption = new ListCopyOption(), SilentModeActionBehaviour = new SilentModeActionBehaviour() }
            };
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(_config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
            _alfresco.Stop();
        }

        /// <summary>
        /// Lists the parent's children from the first one (skip 0) and takes the one with that
        /// name; Single throws when none or more than one match, so a missing or duplicated child
        /// fails the test here. A null parent lists the top of the repository, as the walk from
        /// null to "Sites" relies on.
        /// </summary>
        private async Task<Node> Child(IAlfrescoService service, Node parent, string name)
            => (await service.GetNodeChildrens(parent, 0)).Single(n => n.Name == name);

        // The job: a folder picked in the explorer (Sites/hr/documentLibrary) reaches the library with its file.
        [Fact]
        public async Task FolderPickedInTheExplorerIsCopiedIntoTheLibrary()
        {
            // plan.txt gets a second version "v2" after its first "v1"; the last assertion expects
            // "v2" in SharePoint, so the copy has to carry the latest content and not the first.
            var reports = _alfresco.AddFolder(_library, "Reports");
            var plan = _alfresco.AddContent(reports, "plan.txt", "text/plain", Encoding.UTF8.GetBytes("v1"));
            _alfresco.AddVersion(plan, Encoding.UTF8.GetBytes("v2"), true);
            var library = _sp.Webs[0].AddList("Documents", "Shared Documents", true);

            Node picked;
            using (var service = _factory.GetInstance<IAlfrescoService>())
            {
                service.Connection = _config.AlfrescoConnection;
                // Walks down as a user would in the explorer: the root, then Sites, hr,
                // documentLibrary and Reports, with one listing request for each level.
                var siteNode = await Child(service, await Child(service, null, "Sites"), "hr");
                picked = await Child(service, await Child(service, siteNode, "documentLibrary"), "Reports");
                // Path.Name is the picked node's parent path, not its own: Reports sits in
                // documentLibrary, so the path stops at documentLibrary.
                Assert.Equal("/Company Home/Sites/hr/documentLibrary", picked.Path.Name);
                Assert.Contains("cm:auditable", picked.AspectNames);
            }
            var template = new ContentMigrationTemplateMessage
            {
                ContentMigrationTemplate = new ContentMigrationTemplate(),
                ColumnMappings = new List<SKFieldMappingInfo>(),
                SilentModeActionBehaviour = new SilentModeActionBehaviour()
            };
            // The picked Reports node goes in with its Alfresco parent path
            // "/Sites/hr/documentLibrary", the destination list as a Resource, the library's
            // folder URL as the target and the site name "hr"; the using blocks dispose the
            // service and the migrator.
            using (var migrator = _factory.GetInstance<IAlfrescoContentMigrator>())
                await migrator.StartAlfrescoContentMigration(new List<Node> { picked }, _config.AlfrescoConnection, "/Sites/hr/documentLibrary", template,
                    new Resource { ID = library.Id.ToString(), SiteUrl = _sp.BaseUrl }, library.Web.Url + "/Shared Documents", new ImportCopyOptionsMessage(),
                    _alfresco.BaseUrl, "hr", new List<SKField>());

            // Reports is recreated as a folder directly under the library root, and plan.txt lands
            // inside it holding the second version's bytes.
            Assert.True(library.FolderExists("/Shared Documents/Reports"));
            Assert.Equal("v2", Encoding.UTF8.GetString(library.GetItemByUrl("/Shared Documents/Reports/plan.txt").File.Content));
        }

        // A listing longer than a page (100) is read page after page, from the skip-th child on.
        [Fact]
        public async Task ChildrenAreReadAcrossPagesFromSkip()
        {
            // Adds 130 folders, f000 to f129; the three-digit padding keeps name order and the
            // order they were added the same, so f020 is the 21st child.
            for (int i = 0; i < 130; i++)
                _alfresco.AddFolder(_library, $"f{i:000}");
            using var service = _factory.GetInstance<IAlfrescoService>();
            service.Connection = _config.AlfrescoConnection;

            var children = (await service.GetNodeChildrens(new Node { Id = _library.Id }, 20)).ToList();

            Assert.Equal(110, children.Count);
            Assert.Equal("f020", children[0].Name);
            Assert.Equal("f129", children.Last().Name);
            Assert.Equal(2, _alfresco.Requests.Count(r => r.Contains("/children")));
        }
    }
}
