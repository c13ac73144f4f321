using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlfrescoHost;
using Autofac;
using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.Alfresco.Services.Contracts;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Contracts.Alfresco;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Alfresco;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Connectors
{
    /// <summary>
    /// The connectors as the program joins them: a container with the migration services, a run
    /// scope holding the run's configuration, its factory, and the SharePoint and Alfresco stand-ins.
    /// </summary>
    public class ConnectorTests : IDisposable
    {
        /// <summary>
        /// Shared by all instances and bumped by 2 for each one, so every instance gets two unused
        /// ports.
        /// </summary>
        private static int _port = 5600;
        private readonly SharePointServer _sp;
        private readonly AlfrescoServer _alfresco;
        private readonly IContainer _container;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly MigrationConfigPackage _config;
        private readonly IMigrationBaseFactory _factory;
        private readonly SPList _library;
        private readonly AlfrescoNode _folder;
        private readonly AlfrescoNode _file;

        public ConnectorTests()
        {
            // Interlocked.Add returns the new value, so the first instance gets 5602 for
            // SharePoint and 5603 for Alfresco, and the next gets 5604 and 5605.
            int port = Interlocked.Add(ref _port, 2);
            _sp = SharePointServer.Start($"http://127.0.0.1:{port}");
            // A document library at "Shared Documents"; the tests find migrated items under
            // "/Shared Documents/...".
            _library = _sp.Webs[0].AddList("Documents", "Shared Documents", true);
            _alfresco = AlfrescoServer.Start($"http://127.0.0.1:{port + 1}/alfresco");
            _folder = _alfresco.AddFolder(_alfresco.CompanyHome, "Reports");
            _file = _alfresco.AddContent(_folder, "plan.txt", "text/plain", Encoding.UTF8.GetBytes("v1"));
            // The file now has two versions and its latest content is "v2"; the tests that count
            // versions or read content expect exactly this.
            _alfresco.AddVersion(_file, Encoding.UTF8.GetBytes("v2"), true, "second");

            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            // Starts as SharePoint Online (O365). The URL-length tests change SPVersion to v16 on
            // this shared instance before they run.
            _config = new MigrationConfigPackage
            {
                MigrationModule = MigrationModule.Alfresco,
                Logger = new SKLogger(Guid.NewGuid()),
                CancellationToken = _cancel.Token,
                DestinationConnection = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 },
                CurrentDestinationWeb = new SKWebInfo { SiteUrl = _sp.BaseUrl, SiteName = "Root", WebId = _sp.Webs[0].Id.ToString() },
                AlfrescoConnection = new AlfrescoConnection { SiteUrl = _alfresco.BaseUrl },
                Template = new SKMigrationTemplate { ListCopyOption = new ListCopyOption(), SilentModeActionBehaviour = new SilentModeActionBehaviour() }
            };
            // The scope registers this exact configuration object, so every service resolved from
            // it shares it. That is how the report rows the migrators add become visible through
            // _config.ReportItems.
            var scope = _container.BeginLifetimeScope(b => b.RegisterInstance(_config));
            _factory = scope.Resolve<IMigrationBaseFactory>();
        }

        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
            _alfresco.Stop();
        }

        /// <summary>
        /// Resolves connectors through the run's factory, not the container, so they see the scoped
        /// configuration.
        /// </summary>
        private T Get<T>() => _factory.GetInstance<T>();

        /// <summary>
        /// Reads the destination list back by its id through the list helper, giving the
        /// SKListOrLibrary shape the migrators take. The helper is disposed once the list is read.
        /// </summary>
        private async Task<SKListOrLibrary> DestList(SPList list)
        {
            using var listHelper = Get<ISKListHelper>();
            return await listHelper.GetListById(list.Id, _config.DestinationConnection, _sp.BaseUrl);
        }

        /// <summary>
        /// By default an item already in the target is replaced. No columns are mapped, so only
        /// files, folders, versions and the fields these tests check are written.
        /// </summary>
        private static ContentMigrationTemplateMessage Template(ItemExistsCopyBehaviour behaviour = ItemExistsCopyBehaviour.ReplaceItem) => new ContentMigrationTemplateMessage
        {
            ContentMigrationTemplate = new ContentMigrationTemplate(),
            ColumnMappings = new List<SKFieldMappingInfo>(),
            FileSystemColumnMappings = new List<SKFieldMappingInfo>(),
            SilentModeActionBehaviour = new SilentModeActionBehaviour { ItemExisitsCopyBehaviour = behaviour }
        };

        private async Task MigrateContent(ContentMigrationTemplateMessage template, params SCFile[] files)
        {
            var folders = new List<SCFolder> { new SCFolder { Id = _folder.Id, Name = "Reports", Url = "Reports", IsFolder = true, Author = "admin" } };
            using var migrator = Get<ISCContentMigrator>();
            await migrator.StartContentMigration(Tuple.Create(folders, files.ToList()), await DestList(_library), _library.Web.Url + "/Shared Documents",
                template, new ImportCopyOptionsMessage(), _alfresco.BaseUrl, "site", new List<SKField>());
        }

        /// <summary>
        /// Every SCFile points at the same Alfresco node whatever its name, so a renamed or very
        /// long file still gets plan.txt's versions. FileSizeInBytes 2 matches the two-byte
        /// contents.
        /// </summary>
        private SCFile PlanFile(string name = "plan.txt") => new SCFile { Id = _file.Id, Name = name, Url = "Reports/" + name, MimeType = "text/plain", FileSizeInBytes = 2, Author = "admin" };

        /// <summary>
        /// Takes the last matching row because reruns add rows with the same title; the second
        /// run's row is the one a rerun test checks.
        /// </summary>
        private TransferredItem Row(string title) => _config.ReportItems.Last(r => r.Title == title);

        // Folders and files with their versions reach the library; the report row ends migrated.
        [Fact]
        public async Task ContentMigrationCreatesFoldersAndFilesWithVersions()
        {
            await MigrateContent(Template(), PlanFile());

            var item = _library.GetItemByUrl("/Shared Documents/Reports/plan.txt");
            Assert.True(_library.FolderExists("/Shared Documents/Reports"));
            Assert.Equal("v2", Encoding.UTF8.GetString(item.File.Content));
            Assert.Equal(2, item.Versions.Count);
            Assert.Equal(ItemMigrationStatus.Migrated, Row("plan.txt").Status);
            // Minor versions were switched on for the run and switched off again.
            Assert.False(_library.EnableMinorVersions);
        }

        // Skip of a file already in the target: with SkipItem the second run leaves it alone.
        [Fact]
        public async Task FileAlreadyInTargetIsSkipped()
        {
            await MigrateContent(Template(), PlanFile());
            // The second run finds plan.txt already there. With SkipItem it adds no version, so
            // the count stays at 2.
            await MigrateContent(Template(ItemExistsCopyBehaviour.SkipItem), PlanFile());

            Assert.Equal(MigrateAction.Skip, Row("plan.txt").Action);
            Assert.Equal(2, _library.GetItemByUrl("/Shared Documents/Reports/plan.txt").Versions.Count);
        }

        // The file keeps its source author and creation time, which the listing's tree does not carry.
        [Fact]
        public async Task FileKeepsItsSourceAuthorAndCreated()
        {
            _file.CreatedAt = new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.Zero);
            await MigrateContent(Template(), PlanFile());

            var item = _library.GetItemByUrl("/Shared Documents/Reports/plan.txt");
            Assert.Equal("admin", item.Values["Author"]);
            Assert.Equal("2020-01-02T03:04:05Z", item.Values["Created"]);
        }

        // On a moderated library each file's author is written onto the file itself, with no failed metadata row.
        [Fact]
        public async Task ModeratedLibraryFileKeepsItsAuthor()
        {
            _library.EnableModeration = true;
            // The newest version is written by "jane", so the Editor value "jane" on the file must
            // come from the source versions.
            _alfresco.AddVersion(_file, Encoding.UTF8.GetBytes("v3"), true, "third", "jane");
            await MigrateContent(Template(), PlanFile());

            Assert.Equal("jane", _library.GetItemByUrl("/Shared Documents/Reports/plan.txt").Values["Editor"]);
            Assert.DoesNotContain(_config.ReportItems, r => r.Title == "File Metadata");
        }

        // A rerun with ReplaceItem replaces the file and its history; KeepBoth writes the next free name.
        [Fact]
        public async Task RerunReplacesTheFileOrKeepsBoth()
        {
            await MigrateContent(Template(), PlanFile());
            _alfresco.AddVersion(_file, Encoding.UTF8.GetBytes("v3"), true, "third");
            // The source now has three versions. ReplaceItem replaces the target's two-version
            // history with all three.
            await MigrateContent(Template(ItemExistsCopyBehaviour.ReplaceItem), PlanFile());
            // KeepBoth leaves plan.txt alone and writes the latest content, "v3", under the next
            // free name, plan(1).txt.
            await MigrateContent(Template(ItemExistsCopyBehaviour.KeepBoth), PlanFile());

            Assert.Equal(3, _library.GetItemByUrl("/Shared Documents/Reports/plan.txt").Versions.Count);
            Assert.Equal("v3", Encoding.UTF8.GetString(_library.GetItemByUrl("/Shared Documents/Reports/plan(1).txt").File.Content));
        }

        // A file's own permissions are copied although no column is mapped.
        [Fact]
        public async Task UniquePermissionsAreCopiedWithoutMappedColumns()
        {
            _alfresco.AddPerson("jane", "Jane", "Doe", "jane@example.org");
            _file.IsInheritanceEnabled = false;
            _file.LocallySet.Add(new AlfrescoPermission { AuthorityId = "jane", Name = "Consumer" });
            using (var alfrescoService = Get<IAlfrescoService>())
            {
                alfrescoService.Token = await alfrescoService.InitializeAccessToken(_config.AlfrescoConnection);
                _config.AlfrescoUsers = await alfrescoService.GetUsers();
            }
            var template = Template();
            // Permission copying is turned on while both column mapping lists stay empty.
            template.IsUniquePermissions = true;
            await MigrateContent(template, PlanFile());

            var item = _library.GetItemByUrl("/Shared Documents/Reports/plan.txt");
            // jane's Alfresco Consumer permission must arrive as the SharePoint Read role.
            Assert.Contains(item.RoleAssignments, a => a.Principal.LoginName == "jane" && a.Roles.Contains("Read"));
        }

        // URL-length limit: on premises a URL past the limit is refused unless shortening is allowed.
        [Fact]
        public async Task FileUrlOverTheLimitIsReportedAndNotMigrated()
        {
            _config.DestinationConnection.SPVersion = SharePointVersion.v16;
            // The name alone is 304 characters (300 plus ".txt"), so the file's URL is over the
            // limit.
            string longName = new string('n', 300) + ".txt";
            await MigrateContent(Template(), PlanFile(longName));

            Assert.Equal(ItemMigrationStatus.Error, Row(longName).Status);
            Assert.DoesNotContain(_library.Items, i => i.Name == longName);
        }

        // With shortening allowed, such a file is renamed into the library and its report row says so.
        [Fact]
        public async Task FileUrlOverTheLimitIsShortenedAndItsRenameReported()
        {
            _config.DestinationConnection.SPVersion = SharePointVersion.v16;
            string longName = new string('n', 300) + ".txt";
            using var migrator = Get<ISCContentMigrator>();
            // Called directly so that IsLimitto256 can be set on the copy options; no folders are
            // passed, only the long file.
            await migrator.StartContentMigration(Tuple.Create(new List<SCFolder>(), new List<SCFile> { PlanFile(longName) }), await DestList(_library), _library.Web.Url + "/Shared Documents",
                Template(), new ImportCopyOptionsMessage { IsLimitto256 = true }, _alfresco.BaseUrl, "site", new List<SKField>());

            Assert.Contains("renamed", Row(longName).Details);
        }

        // Cancellation stops the run and reaches the caller.
        [Fact]
        public async Task CancelledMigrationThrows()
        {
            // The token is cancelled before the run starts. ThrowsAnyAsync also accepts derived
            // exceptions such as TaskCanceledException, and no file may have been written.
            _cancel.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => MigrateContent(Template(), PlanFile()));
            Assert.Null(_library.GetItemByUrl("/Shared Documents/Reports/plan.txt"));
        }

        // Each DataTable row becomes a list item with its mapped values.
        [Fact]
        public async Task ListItemsFromDataTableAreCreated()
        {
            // The last argument false makes a plain list, not a library, at "Lists/Tasks".
            var list = _sp.Webs[0].AddList("Tasks", "Lists/Tasks", false);
            var title = new SKField { InternalName = "Title", DisplayName = "Title", FieldTypeAsString = "Text" };
            var template = Template();
            // Maps the DataTable column "cm:title" onto the destination field Title; the table's
            // column name must match the source field's InternalName.
            template.FileSystemColumnMappings.Add(new SKFieldMappingInfo { DestField = title, MappedSourceFields = new List<SKField> { new SKField { InternalName = "cm:title", DisplayName = "cm:title" } } });
            var table = new DataTable();
            table.Columns.Add("cm:title");
            table.Rows.Add("first");
            table.Rows.Add("second");

            using var migrator = Get<ISCContentMigrator>();
            // Each of the two rows should become one item, in row order. The report row for
            // "second" shows the items are reported by their Title value.
            await migrator.MigreateListItems(table, await DestList(list), template, list.RootFolderUrl, _alfresco.BaseUrl, "site", new List<SKField>(), "dl:task");

            Assert.Equal(new[] { "first", "second" }, list.Items.Select(i => i.Values["Title"]));
            Assert.Equal(ItemMigrationStatus.Success, Row("second").Status);
        }

        // An item's own Alfresco permissions, groups told from users.
        [Fact]
        public async Task UniquePermissionsOfAnItemAreRead()
        {
            _alfresco.AddPerson("jane", "Jane", "Doe", "jane@example.org");
            _file.IsInheritanceEnabled = false;
            // Permissions are read back in the order they were added here.
            // "GROUP_site_hr_SiteManager" is expected as the group "site_hr": both the GROUP_
            // prefix and the trailing _SiteManager are dropped.
            _file.LocallySet.Add(new AlfrescoPermission { AuthorityId = "GROUP_site_hr_SiteManager", Name = "SiteManager" });
            _file.LocallySet.Add(new AlfrescoPermission { AuthorityId = "jane", Name = "Consumer" });
            _file.LocallySet.Add(new AlfrescoPermission { AuthorityId = "GROUP_Editors", Name = "Editor" });
            using (var alfrescoService = Get<IAlfrescoService>())
            {
                alfrescoService.Token = await alfrescoService.InitializeAccessToken(_config.AlfrescoConnection);
                _config.AlfrescoUsers = await alfrescoService.GetUsers();
            }

            using var migrator = Get<ISCContentMigrator>();
            // Only the tuple's first part, the permission list, is checked.
            var permissions = (await migrator.GetItemUniquePermissions(ActionType.Migrate, _file.Id)).Item1;

            Assert.Equal(PrincipalType.Group, permissions[0].PrincipalType);
            Assert.Equal("site_hr", permissions[0].Name);
            Assert.Equal(PrincipalType.User, permissions[1].PrincipalType);
            Assert.Equal("jane", permissions[1].LoginName);
            // Only a site group's trailing role is taken off a group name.
            Assert.Equal("Editors", permissions[2].Name);
        }

        // A list missing at the destination is created and gets its columns; run again, it is reused (Skip).
        [Fact]
        public async Task ListMigrationCreatesListWithColumnsThenReusesIt()
        {
            var scList = new SCListOrLibrary { Title = "Contacts", Url = "/Lists/Contacts", SiteUrl = _alfresco.BaseUrl };
            // The first call creates "Contacts" at /Lists/Contacts. Its columns are then added
            // through the column migrator, using a migration info that joins the source and
            // destination lists.
            var destList = await Get<ISCListMigrator>().MigrateList(scList, _sp.BaseUrl);
            var info = new SCListMigrationInfo { Srcsiteurl = _alfresco.BaseUrl, Destsiteurl = _sp.BaseUrl, SrcList = new SKListOrLibrary(), DestList = destList };
            await Get<ISCColumnMigrator>().CreateListColumns(info, new List<SKField> { new SKField { InternalName = "Phone", DisplayName = "Phone", FieldTypeAsString = "Text" } });
            // The second call must return the list already created, not a new one. Its report row
            // has the action Skip, after the first call's ADD.
            var reused = await Get<ISCListMigrator>().MigrateList(scList, _sp.BaseUrl);

            var list = _sp.Webs[0].GetListByUrl("Lists/Contacts");
            Assert.Equal(new[] { list.Id, list.Id }, new[] { destList.Id, reused.Id });
            Assert.False(list.IsLibrary);
            Assert.NotNull(list.GetField("Phone"));
            Assert.Equal(new[] { MigrateAction.ADD, MigrateAction.Skip }, _config.ReportItems.Where(r => r.Title == "Contacts").Select(r => r.Action).ToArray());
        }

        // Alfresco nodes chosen in the explorer are walked and migrated into the library.
        [Fact]
        public async Task AlfrescoContentMigrationMigratesSelectedNodes()
        {
            List<Node> selected;
            using (var alfrescoService = Get<IAlfrescoService>())
                selected = (await alfrescoService.GetNodeChildrens(new Node { Id = _alfresco.CompanyHome.Id })).ToList();

            using var migrator = Get<IAlfrescoContentMigrator>();
            // The library is named by its id and site URL; the library's folder URL is its target.
            await migrator.StartAlfrescoContentMigration(selected, _config.AlfrescoConnection, "/", Template(), new Resource { ID = _library.Id.ToString(), SiteUrl = _sp.BaseUrl },
                _library.Web.Url + "/Shared Documents", new ImportCopyOptionsMessage(), _alfresco.BaseUrl, "site", new List<SKField>());

            Assert.Equal("v2", Encoding.UTF8.GetString(_library.GetItemByUrl("/Shared Documents/Reports/plan.txt").File.Content));
        }

        // The inventory lists each selected node followed by its descendants, with counts.
        [Fact]
        public async Task AlfrescoInventoryListsNodesWithTheirChildren()
        {
            List<Node> selected;
            using (var alfrescoService = Get<IAlfrescoService>())
                selected = (await alfrescoService.GetNodeChildrens(new Node { Id = _alfresco.CompanyHome.Id })).ToList();

            using var inventory = Get<IAlfrescoInventory>();
            // The inventory takes the same selection as the migration, with default copy options.
            var nodes = await inventory.StartAlfrescoInventory(selected, _config.AlfrescoConnection, new ImportCopyOptionsMessage());

            Assert.Equal(new[] { "Reports", "plan.txt" }, nodes.Select(n => n.Name));
            // The Reports folder's count is 1, the one file under it.
            Assert.Equal(1, nodes[0].ItemsCount);
        }
    }
}
