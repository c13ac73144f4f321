/*
 * Runs SharePoint list, site, content, bulk-edit and local-import migrations against two local
 * SharePointServer instances, one source and one destination, on fresh ports for each test. The
 * constructor registers one MigrationConfigPackage in an Autofac lifetime scope and resolves the
 * factory from that scope. Each test then shapes the source, adjusts _config.Template or passes
 * options, runs one migrator from the factory, and asserts on the destination server, on
 * _config.ReportItems or on rows seen through _config.ItemTransferred. Dispose stops both servers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Migration
{
    /// <summary>
    /// SharePoint migration and file-system import as the migration screens run them:
    /// the run's factory gives the migrators, which copy between two SharePoint stand-ins.
    /// </summary>
    public class SharePointMigrationTests : IDisposable
    {
        /// <summary>
        /// This static counter is shared by every instance of the class, and each instance claims
        /// two consecutive ports. Interlocked.Add returns the new value, so the first instance gets
        /// 9302 for the source and 9303 for the destination.
        /// </summary>
        private static int _port = 9300;
        private readonly SharePointServer _src;
        private readonly SharePointServer _dest;
        private readonly IContainer _container;
        private readonly MigrationConfigPackage _config;
        private readonly IMigrationBaseFactory _factory;

        /// <summary>
        /// Each xUnit test gets a new instance, so every test starts with empty servers and a fresh
        /// config.
        /// </summary>
        public SharePointMigrationTests()
        {
            int port = Interlocked.Add(ref _port, 2);
            _src = SharePointServer.Start($"http://127.0.0.1:{port}");
            _dest = SharePointServer.Start($"http://127.0.0.1:{port + 1}");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            _config = new MigrationConfigPackage
            {
                MigrationModule = MigrationModule.MigrateSiteObjects,
                Logger = new SKLogger(Guid.NewGuid()),
                SourceConnection = new Connection { SiteUrl = _src.BaseUrl, RootSiteUrl = _src.BaseUrl, SPVersion = SharePointVersion.O365 },
                DestinationConnection = new Connection { SiteUrl = _dest.BaseUrl, RootSiteUrl = _dest.BaseUrl, SPVersion = SharePointVersion.O365 },
                CurrentSourceWeb = new SKWebInfo(_src.BaseUrl + "/", "Root", _src.Webs[0].Id.ToString()),
                CurrentDestinationWeb = new SKWebInfo(_dest.BaseUrl + "/", "Root", _dest.Webs[0].Id.ToString()),
                // The copy options dialogs' defaults: lists with their content, item permissions and sub-sites.
                Template = new SKMigrationTemplate
                {
                    ListCopyOption = new ListCopyOption { CanMigrateListAndLibraries = true, IsListContent = true, CanPreserveItemUniquePermissions = true, IsSubsites = true },
                    SilentModeActionBehaviour = new SilentModeActionBehaviour()
                }
            };
            // Registering _config as an instance in the child scope means the migrators the
            // factory returns use this same object. Tests can therefore change _config.Template
            // after construction and read _config.ReportItems after the run.
            _factory = _container.BeginLifetimeScope(b => b.RegisterInstance(_config)).Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _src.Stop();
            _dest.Stop();
        }

        // List copy: the list is created with its columns, and its items with their values.
        [Fact]
        public async Task ListWithItemsIsCopied()
        {
            // The third AddList argument is false for these plain lists and true for the libraries
            // that hold files further down.
            var tasks = _src.Webs[0].AddList("Tasks", "Lists/Tasks", false);
            tasks.AddField("Priority", "Priority", "Text");
            tasks.AddItem(new Dictionary<string, string> { ["Title"] = "first", ["Priority"] = "High" });
            tasks.AddItem(new Dictionary<string, string> { ["Title"] = "second", ["Priority"] = "Low" });

            using (var migrator = _factory.GetInstance<ISKListMigrator>())
                await migrator.StartListMigration(new List<Resource> { new Resource(SharePointSiteObject.List) { ID = tasks.Id.ToString(), Name = "Tasks" } });

            var copy = _dest.Webs[0].GetListByUrl("Lists/Tasks");
            Assert.NotNull(copy.GetField("Priority"));
            Assert.Equal(new[] { "first:High", "second:Low" }, copy.Items.Select(i => i.Values["Title"] + ":" + i.Values["Priority"]));
            // Every report row the list run produced must have ended as Success.
            Assert.All(_config.ReportItems, r => Assert.Equal(ItemMigrationStatus.Success, r.Status));
        }

        // A list copy with columns and content types: the list's content type comes with its column.
        [Fact]
        public async Task ListCopyBringsItsContentTypes()
        {
            var web = _src.Webs[0];
            web.AddSiteField("ContractEnd", "Contract End", "DateTime");
            var vendors = web.AddList("Vendors", "Lists/Vendors", false);
            vendors.AddContentType(web.AddContentType("Vendor Record", fieldNames: "ContractEnd"));
            // The constructor's template leaves the columns-and-content-types option off, so only
            // this test turns it on.
            _config.Template.ListCopyOption.CanCopyColumnsAndContentTypes = true;

            using (var migrator = _factory.GetInstance<ISKListMigrator>())
                await migrator.StartListMigration(new List<Resource> { new Resource(SharePointSiteObject.List) { ID = vendors.Id.ToString(), Name = "Vendors" } });

            var copy = _dest.Webs[0].GetListByUrl("Lists/Vendors");
            // Exactly one content type is expected, the one added to the source list, and it must
            // bring its site column with it.
            Assert.Equal(new[] { "Vendor Record" }, copy.ContentTypes.Select(c => c.Name));
            Assert.NotNull(copy.GetField("ContractEnd"));
        }

        // A later list copy onto the list an earlier run made: Merge adds the new item, Skip adds none again.
        [Fact]
        public async Task ListCopyOntoAnExistingListMergesOrSkips()
        {
            var tasks = _src.Webs[0].AddList("Tasks", "Lists/Tasks", false);
            tasks.AddItem(new Dictionary<string, string> { ["Title"] = "first" });
            var resources = new List<Resource> { new Resource(SharePointSiteObject.List) { ID = tasks.Id.ToString(), Name = "Tasks" } };
            var behaviour = _config.Template.SilentModeActionBehaviour;
            // The first pass creates the list, because it does not yet exist, and copies "first".
            // The source then gains "second". The Merge pass adds "second", and the last Skip pass
            // must add nothing, leaving exactly two items.
            foreach (var whenListExists in new[] { SiteObjectExistsBehaviour.Skip, SiteObjectExistsBehaviour.MergeSourceWithDestination, SiteObjectExistsBehaviour.Skip })
            {
                // ProcessedObjects is cleared each pass, so the same config does not treat the
                // list as already handled by the previous run.
                _config.ProcessedObjects.Clear();
                behaviour.SiteObjectExistsBehaviour = whenListExists;
                using (var migrator = _factory.GetInstance<ISKListMigrator>())
                    await migrator.StartListMigration(resources);
                // This holds only after the first pass, so "second" is added to the source once.
                if (tasks.Items.Count == 1)
                    tasks.AddItem(new Dictionary<string, string> { ["Title"] = "second" });
            }

            Assert.Equal(new[] { "first", "second" }, _dest.Webs[0].GetListByUrl("Lists/Tasks").Items.Select(i => i.Values["Title"]));
        }

        // A list copy whose items share a title, told apart by their created time: Skip copies each once, and a rerun
        // with Replace (the list copy options then merge into the existing list) replaces each by its own copy.
        [Fact]
        public async Task ListCopyKeepsItemsThatShareATitle()
        {
            var pumps = _src.Webs[0].AddList("Pumps", "Lists/Pumps", false);
            // Two items share the title "Pump" and differ only in Created, plus one "Valve",
            // giving three source items.
            foreach (var (title, day) in new[] { ("Pump", 1), ("Pump", 2), ("Valve", 3) })
                pumps.AddItem(new Dictionary<string, string> { ["Title"] = title, ["Created"] = $"2024-03-0{day}T08:00:00Z" });
            var behaviour = _config.Template.SilentModeActionBehaviour;
            foreach (var whenItemExists in new[] { ItemExistsCopyBehaviour.SkipItem, ItemExistsCopyBehaviour.ReplaceItem })
            {
                _config.ProcessedObjects.Clear();
                behaviour.ItemExisitsCopyBehaviour = whenItemExists;
                // Skip for items is paired with Skip for the list, while Replace is paired with
                // Merge so the rerun writes into the list the first pass made.
                behaviour.SiteObjectExistsBehaviour = whenItemExists == ItemExistsCopyBehaviour.SkipItem ? SiteObjectExistsBehaviour.Skip : SiteObjectExistsBehaviour.MergeSourceWithDestination;
                using (var migrator = _factory.GetInstance<ISKListMigrator>())
                    await migrator.StartListMigration(new List<Resource> { new Resource(SharePointSiteObject.List) { ID = pumps.Id.ToString(), Name = "Pumps" } });
                // Comparing title plus Created in order means both Pump items must stay separate
                // on each pass, three in all, and neither pass may drop or duplicate one.
                Assert.Equal(pumps.Items.Select(i => i.Values["Title"] + i.Values["Created"]), _dest.Webs[0].GetListByUrl("Lists/Pumps").Items.Select(i => i.Values["Title"] + i.Values["Created"]));
            }
        }

        // Site copy: the web becomes a sub-site of the destination with its library, folders, files and sub-sites.
        [Fact]
        public async Task WebWithListsAndSubsitesIsCopied()
        {
            // The source gets a web at /projects with a child web at /projects/alpha; the copy
            // must recreate both under the same paths on the destination.
            var web = _src.AddWeb("/projects", "Projects");
            _src.AddWeb("/projects/alpha", "Alpha");
            var docs = web.AddList("Documents", "Shared Documents", true);
            docs.AddFolder("/projects/Shared Documents", "Plans");
            docs.SaveFile("/projects/Shared Documents/Plans/plan.txt", Encoding.UTF8.GetBytes("v1"), null);
            // Saving the same path twice gives the file two versions, with "v2" current.
            docs.SaveFile("/projects/Shared Documents/Plans/plan.txt", Encoding.UTF8.GetBytes("v2"), null);

            using (var migrator = _factory.GetInstance<ISKWebMigrator>())
                await migrator.StartWebMigration(new List<Resource> { new Resource(SharePointSiteObject.Web) { SiteUrl = web.Url } });

            var file = _dest.FindWeb("/projects").GetListByUrl("Shared Documents").GetItemByUrl("/projects/Shared Documents/Plans/plan.txt");
            Assert.Equal("v2", Encoding.UTF8.GetString(file.File.Content));
            // Both versions must arrive, not just the current content.
            Assert.Equal(2, file.Versions.Count);
            Assert.Equal("Alpha", _dest.FindWeb("/projects/alpha").Title);
        }

        // Site copy of one web with its options: the URL name and title given (its lists keep theirs); without Subsites its sub-sites stay behind.
        [Fact]
        public async Task SingleWebTakesItsOptionsNameAndTitle()
        {
            var web = _src.AddWeb("/projects", "Projects");
            _src.AddWeb("/projects/alpha", "Alpha");
            web.AddList("Tasks", "Lists/Tasks", false);
            web.AddList("Docs", "Docs", true);
            var option = _config.Template.ListCopyOption;
            (option.IsSingleList, option.SourceWebUrlName, option.Title, option.IsSubsites) = (true, "archive", "Archive", false);

            using (var migrator = _factory.GetInstance<ISKWebMigrator>())
                await migrator.StartWebMigration(new List<Resource> { new Resource(SharePointSiteObject.Web) { SiteUrl = web.Url } });

            Assert.Equal("Archive", _dest.FindWeb("/archive").Title);
            Assert.Equal(new[] { "Tasks", "Docs" }, _dest.FindWeb("/archive").Lists.Select(l => l.Title));
            // IsSubsites is false, so the child web must not appear under the new URL.
            Assert.Null(_dest.FindWeb("/archive/alpha"));
        }

        // List copy with Permissions (the dialog's default): a list with its own permissions keeps them, through the permission level mappings.
        [Fact]
        public async Task ListCopyBringsTheListsOwnPermissions()
        {
            var hrDocs = _src.Webs[0].AddList("HR Docs", "HR Docs", true);
            // After inheritance is broken, the assignment added next is the list's only one; the
            // assertion expects exactly one on the copy.
            hrDocs.BreakRoleInheritance(false);
            hrDocs.AddRoleAssignment(_src.AddUser("i:0#.f|membership|hr1@contoso.com", "hr1", "hr1@contoso.com"), "Contribute");
            _config.Template.ListCopyOption.IsCustomPermissions = true;
            // The mapping turns the source level "Contribute" into "Edit", which is the role the
            // copied assignment must carry.
            _config.PermisssionLevelMappings = new List<SKPermission> { new SKPermission { Name = "Contribute", MappedPermissionLevel = "Edit" } };

            using (var migrator = _factory.GetInstance<ISKListMigrator>())
                await migrator.StartListMigration(new List<Resource> { new Resource(SharePointSiteObject.Library) { ID = hrDocs.Id.ToString(), Name = "HR Docs" } });

            var copy = _dest.Webs[0].GetListByUrl("HR Docs");
            Assert.True(copy.HasUniqueRoleAssignments);
            // Each assignment is flattened to login name, a colon, and its roles joined by commas.
            Assert.Equal(new[] { "i:0#.f|membership|hr1@contoso.com:Edit" }, copy.RoleAssignments.Select(a => a.Principal.LoginName + ":" + string.Join(",", a.Roles)));
        }

        // Content copy with its options: an existing file stays (Keep both) and the copy beside it brings its last version only.
        [Fact]
        public async Task ContentCopyKeepsTheExistingFileAndLimitsVersions()
        {
            var source = _src.Webs[0].AddList("Documents", "Shared Documents", true);
            // Three saves to one path leave three versions, with "v3" current.
            foreach (var text in new[] { "v1", "v2", "v3" })
                source.SaveFile("/Shared Documents/a.txt", Encoding.UTF8.GetBytes(text), null);
            var target = _dest.Webs[0].AddList("Documents", "Shared Documents", true);
            // The destination already holds a file at the same URL, so the copy runs into the
            // item-exists behaviour.
            target.SaveFile("/Shared Documents/a.txt", Encoding.UTF8.GetBytes("old"), null);
            // KeepBoth leaves the existing file and saves the copy beside it, and IsLimitEnabled
            // with Versions = 1 caps the copy's history at one version.
            var options = new ContentMigrationTemplateMessage
            {
                SilentModeActionBehaviour = new SilentModeActionBehaviour { ItemExisitsCopyBehaviour = ItemExistsCopyBehaviour.KeepBoth },
                IsLimitEnabled = true,
                Versions = 1
            };

            using (var migrator = _factory.GetInstance<ISKContentMigrator>())
                await migrator.StartContentMigration(new List<string> { source.GetItemByUrl("/Shared Documents/a.txt").Id.ToString() }, options,
                    new Resource { ID = source.Id.ToString() }, new Resource { ID = target.Id.ToString() }, _src.BaseUrl, _dest.BaseUrl, SharePointSiteObject.Library, null);

            Assert.Equal("old", Encoding.UTF8.GetString(target.GetItemByUrl("/Shared Documents/a.txt").File.Content));
            // The kept-both copy takes the name with " (1)" inserted before the extension.
            var copy = target.GetItemByUrl("/Shared Documents/a (1).txt");
            Assert.Equal("v3", Encoding.UTF8.GetString(copy.File.Content));
            // Of the three source versions only the current one, "v3", comes over.
            Assert.Single(copy.Versions);
        }

        // Content screen: its options dialog sets no behaviour column, so a plain item is known by its Title (Skip keeps it, Replace replaces it);
        // its final row is a list item (the kind the screen counts) that is skipped or copied.
        [Fact]
        public async Task ContentCopyKnowsAPlainItemByItsTitle()
        {
            var source = _src.Webs[0].AddList("Issues", "Lists/Issues", false);
            source.AddField("Priority", "Priority", "Text");
            var item = source.AddItem(new Dictionary<string, string> { ["Title"] = "Printer jam", ["Priority"] = "High" });
            var target = _dest.Webs[0].AddList("Issues", "Lists/Issues", false);
            target.AddField("Priority", "Priority", "Text");
            // The target already has an item titled "Printer jam" with a different Priority, so
            // the copy meets an existing item matched by Title.
            target.AddItem(new Dictionary<string, string> { ["Title"] = "Printer jam", ["Priority"] = "Low" });
            var rows = new List<TransferredItem>();
            // Only Append rows, the final state of each row, are collected, so each pass should
            // add exactly one row.
            _config.ItemTransferred += (row, mode) => { if (mode == SaveMode.Append) rows.Add(row); };
            // On the Skip pass the target keeps "Low" and the row is Skipped; on the Replace pass
            // it takes "High" and the row is Success.
            foreach (var (behaviour, expected, status) in new[] { (ItemExistsCopyBehaviour.SkipItem, "Low", ItemMigrationStatus.Skipped), (ItemExistsCopyBehaviour.ReplaceItem, "High", ItemMigrationStatus.Success) })
            {
                rows.Clear();
                var options = new ContentMigrationTemplateMessage { SilentModeActionBehaviour = new SilentModeActionBehaviour { ItemExisitsCopyBehaviour = behaviour } };
                using (var migrator = _factory.GetInstance<ISKContentMigrator>())
                    await migrator.StartContentMigration(new List<string> { item.Id.ToString() }, options,
                        new Resource { ID = source.Id.ToString() }, new Resource { ID = target.Id.ToString() }, _src.BaseUrl, _dest.BaseUrl, SharePointSiteObject.List, null);
                // After Replace there is still one item, so the existing item was replaced rather
                // than a second one added.
                Assert.Equal(new[] { "Printer jam:" + expected }, target.Items.Select(i => i.Values["Title"] + ":" + i.Values["Priority"]));
                Assert.Equal(new[] { (SharePointSiteObject.ListItem, status) }, rows.Select(r => (r.SPObject, r.Status)));
            }
        }

        // Bulk edit: each item edited is a report row, sent first and then with its outcome (Append).
        [Fact]
        public async Task BulkEditReportsEachItem()
        {
            var tasks = _src.Webs[0].AddList("Tasks", "Lists/Tasks", false);
            tasks.AddField("Priority", "Priority", "Text");
            var item = tasks.AddItem(new Dictionary<string, string> { ["Title"] = "first" });
            var modes = new List<SaveMode>();
            // Every mode is recorded, so the first send and the outcome both show up.
            _config.ItemTransferred += (row, mode) => modes.Add(mode);
            var template = new SKBulkUpdateTemplate();
            template.ContentTypeAndItsFields.Add(new SKModels.Mapping.SKContentTypeAndItsFields
            {
                BulkMedataColumnMappings = new List<SKModels.Mapping.BulkMedataColumnMappings> { new SKModels.Mapping.BulkMedataColumnMappings { InternalName = "Priority", Type = "Text", Value = "High" } }
            });

            using (var editor = _factory.GetInstance<ISKBulkUpdateMetadata>())
                await editor.StartBulkUpdate(new List<string> { item.Id.ToString() }, new Resource { ID = tasks.Id.ToString() }, _src.BaseUrl, null, template);

            Assert.Equal("High", item.Values["Priority"]);
            Assert.Equal(new[] { SaveMode.INSERT, SaveMode.Append }, modes.ToArray());
            // Single fails on zero or several rows, so the edit must yield exactly one report row.
            Assert.Equal(ItemMigrationStatus.Success, _config.ReportItems.Single().Status);
        }

        // A local folder tree is imported into a library, folders first, files with their content.
        [Fact]
        public async Task LocalFolderTreeIsImportedIntoLibrary()
        {
            var library = _dest.Webs[0].AddList("Documents", "Shared Documents", true);
            // The "N" format gives a Guid without hyphens, which names a fresh local folder for
            // this test.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Reports"));
            File.WriteAllText(Path.Combine(root, "Reports", "q1.txt"), "quarter");
            try
            {
                // The file entry is listed before its folder entry, and the assertions still
                // require both in the library. Size 7 is the byte length of "quarter" in UTF-8.
                var tree = new List<SKFileSystemTree>
                {
                    new SKFileSystemTree { ID = "f", Name = "q1.txt", Url = "/Reports/q1.txt", FullUrl = Path.Combine(root, "Reports", "q1.txt"), Size = 7, Type = SharePointSiteObject.FileSystemFile, Modified = "2020-01-02 10:00:00" },
                    new SKFileSystemTree { ID = "d", Name = "Reports", Url = "/Reports", FullUrl = Path.Combine(root, "Reports"), Type = SharePointSiteObject.FileSystemFolder }
                };
                using (var importer = _factory.GetInstance<ISKFileSystemToSPImporter>())
                    await importer.StartImportFromFsToSP(tree, new Resource(SharePointSiteObject.Library) { ID = library.Id.ToString() }, _dest.BaseUrl,
                        new ImportCopyOptionsMessage(), new ContentMigrationTemplateMessage { SilentModeActionBehaviour = new SilentModeActionBehaviour() });
            }
            finally
            {
                // The local tree is removed even if the import throws; the assertions after this
                // read only from the server.
                Directory.Delete(root, true);
            }

            var file = library.GetItemByUrl("/Shared Documents/Reports/q1.txt");
            Assert.True(library.GetItemByUrl("/Shared Documents/Reports").IsFolder);
            Assert.Equal("quarter", Encoding.UTF8.GetString(file.File.Content));
            // Only the leading part of Modified is checked, so it must come from the tree entry's
            // Modified while allowing for how the server formats or shifts the stored value.
            Assert.StartsWith("2020-01-0", file.Values["Modified"]);
        }
    }
}
