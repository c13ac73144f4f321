/*
 * Exercises the file system import against a local SharePoint server and a temporary folder tree:
 * a pre-check, the import itself and a post-check. Each phase runs with its own config from Run
 * and its own service resolved through Factory. Tree describes the on-disk Reports/q1.txt as
 * SKFileSystemTree rows, plus optional extra root files, and Template sets how an item that
 * already exists is treated. Tests create their library themselves, then read back reports,
 * inventory rows and item values from the server. The constructor writes the 7-byte file once per
 * test object, and Dispose deletes the whole tree.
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
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Inventory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.MigrateContent
{
    /// <summary>The file system import screen's job: a local tree checked, imported into a library, checked again; its inventory.</summary>
    public class FileSystemImportTests : IDisposable
    {
        /// <summary>
        /// Bumped with Interlocked so each test object's server gets its own port.
        /// </summary>
        private static int _port = 18460;
        private readonly SharePointServer _sp;
        private readonly IContainer _container;
        /// <summary>
        /// A unique temporary root per test object holds the local tree; Dispose deletes it
        /// recursively.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public FileSystemImportTests()
        {
            _sp = SharePointServer.Start($"http://127.0.0.1:{Interlocked.Increment(ref _port)}");
            var builder = new ContainerBuilder();
            builder.RegisterModule<MigrationServicesModule>();
            _container = builder.Build();
            // Reports/q1.txt holds quarter, 7 bytes, the size Tree records for it.
            Directory.CreateDirectory(Path.Combine(_root, "Reports"));
            File.WriteAllText(Path.Combine(_root, "Reports", "q1.txt"), "quarter");
        }

        public void Dispose()
        {
            _container.Dispose();
            _sp.Stop();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Each call opens a new lifetime scope with the given config registered, so each phase's
        /// service writes into that phase's config.
        /// </summary>
        private IMigrationBaseFactory Factory(MigrationConfigPackage config) => _container.BeginLifetimeScope(b => b.RegisterInstance(config)).Resolve<IMigrationBaseFactory>();

        /// <summary>
        /// A new config per phase keeps the pre-check, import and post-check reports apart; only
        /// the action type differs, and the report is initialized before the config reaches
        /// Factory.
        /// </summary>
        private MigrationConfigPackage Run(ActionType action)
        {
            var config = new MigrationConfigPackage
            {
                MigrationModule = MigrationModule.ImportContent,
                ActionType = action,
                Logger = new SKLogger(Guid.NewGuid()),
                DestinationConnection = new Connection { SiteUrl = _sp.BaseUrl, RootSiteUrl = _sp.BaseUrl, SPVersion = SharePointVersion.O365 }
            };
            config.InitializeReport();
            return config;
        }

        /// <summary>
        /// The file row comes before its folder and links to it through ParentId d; the folder
        /// records one item and 7 bytes. Each extra name becomes a root-level file row with that
        /// name, URL and a path under _root, with no size and no file written for it.
        /// </summary>
        private List<SKFileSystemTree> Tree(params string[] extraFiles) => new[]
        {
            new SKFileSystemTree { ID = "f", ParentId = "d", Name = "q1.txt", Url = "Reports/q1.txt", FullUrl = Path.Combine(_root, "Reports", "q1.txt"), Size = 7, Type = SharePointSiteObject.FileSystemFile },
            new SKFileSystemTree { ID = "d", Name = "Reports", Url = "/Reports", FullUrl = Path.Combine(_root, "Reports"), Type = SharePointSiteObject.FileSystemFolder, ItemsCount = 1, FolderSize = 7 }
        }.Concat(extraFiles.Select(n => new SKFileSystemTree { ID = n, Name = n, Url = n, FullUrl = Path.Combine(_root, n), Type = SharePointSiteObject.FileSystemFile })).ToList();

        /// <summary>
        /// Only the behaviour for an item that already exists varies between tests.
        /// </summary>
        private static ContentMigrationTemplateMessage Template(ItemExistsCopyBehaviour behaviour) =>
            new ContentMigrationTemplateMessage { SilentModeActionBehaviour = new SilentModeActionBehaviour { ItemExisitsCopyBehaviour = behaviour } };

        // Pre-check (ready, with an inventory row each), import, post-check (every item found).
        [Fact]
        public async Task LocalTreeIsCheckedImportedAndFoundInLibrary()
        {
            // Each test adds its own Shared Documents library to the server's first web.
            var library = _sp.Webs[0].AddList("Documents", "Shared Documents", true);
            var target = new Resource(SharePointSiteObject.Library) { ID = library.Id.ToString() };
            var options = new ImportCopyOptionsMessage();

            // The pre-check uses ReplaceItem and runs against an empty library, so every row is
            // expected to pass.
            var pre = Run(ActionType.PreCheck);
            using (var check = Factory(pre).GetInstance<ISKFileSystemToSpPreMigrator>())
                await check.FSToSPPreMigrationCheck(Tree(), target, _sp.BaseUrl, options, Template(ItemExistsCopyBehaviour.ReplaceItem));
            Assert.All(pre.ReportItems, r => Assert.Equal(ItemMigrationStatus.Success, r.Status));
            // Only entries that carry an InventoryItem are compared, sorted ordinally: uppercase R
            // sorts before lowercase q, so Reports comes before q1.txt.
            Assert.Equal(new[] { "Reports", "q1.txt" }, pre.InventoryItems.Where(e => e.InventoryItem != null).Select(e => e.InventoryItem.Name).OrderBy(n => n, StringComparer.Ordinal));

            var copy = Run(ActionType.Migration);
            using (var importer = Factory(copy).GetInstance<ISKFileSystemToSPImporter>())
                await importer.StartImportFromFsToSP(Tree(), target, _sp.BaseUrl, options, Template(ItemExistsCopyBehaviour.ReplaceItem));
            // The file lands inside its folder under the library root, content read back as UTF-8.
            Assert.Equal("quarter", Encoding.UTF8.GetString(library.GetItemByUrl("/Shared Documents/Reports/q1.txt").File.Content));

            var post = Run(ActionType.PostMigrationCheck);
            using (var check = Factory(post).GetInstance<ISkFileSystemPostMigration>())
                await check.StartFileSystemPostMigration(Tree(), target, _sp.BaseUrl, options, Template(ItemExistsCopyBehaviour.ReplaceItem));
            // Both the folder and the file are found, giving two successful rows.
            Assert.Equal(2, post.ReportItems.Count(r => r.Status == ItemMigrationStatus.Success));
        }

        // A name SharePoint refuses, not replaced, is an error (an inventory warning); a file already there under SkipItem is skipped.
        [Fact]
        public async Task PreCheckReportsRefusedNamesAndExistingFiles()
        {
            var library = _sp.Webs[0].AddList("Documents", "Shared Documents", true);
            // Reports/q1.txt already exists with other content, so SkipItem has an item to skip.
            library.AddFolder("/Shared Documents", "Reports");
            library.SaveFile("/Shared Documents/Reports/q1.txt", Encoding.UTF8.GetBytes("old"), null);

            var pre = Run(ActionType.PreCheck);
            // The extra file name contains a pipe, a character SharePoint does not accept in file
            // names.
            using (var check = Factory(pre).GetInstance<ISKFileSystemToSpPreMigrator>())
                await check.FSToSPPreMigrationCheck(Tree("a|b.txt"), new Resource(SharePointSiteObject.Library) { ID = library.Id.ToString() }, _sp.BaseUrl,
                    new ImportCopyOptionsMessage(), Template(ItemExistsCopyBehaviour.SkipItem));

            // The refused name is an error in the report.
            Assert.Equal(ItemMigrationStatus.Error, pre.ReportItems.Single(r => r.Title == "a|b.txt").Status);
            var existing = pre.ReportItems.Single(r => r.Title == "q1.txt");
            // The existing file under SkipItem is only a warning, with details saying it was
            // skipped.
            Assert.Equal(ItemMigrationStatus.Warning, existing.Status);
            Assert.Contains("skipped", existing.Details);
            // The same refused name appears in the inventory as a Warning rather than an Error,
            // tagged with the pre-check report's id as its session.
            var row = pre.InventoryItems.Select(e => e.InventoryItem).Single(i => i?.Name == "a|b.txt");
            Assert.Equal(ItemMigrationStatus.Warning, row.Status);
            Assert.Equal(pre.Report.Id, row.SessionId);
        }

        // A folder opened in the right pane is the destination (the pane gives its URL), and the dialog's property
        // and content type mappings fill the imported file's columns.
        [Fact]
        public async Task ImportLandsInOpenedFolderWithMappedProperties()
        {
            // Inbox is the folder the import is aimed at, and DocTitle is a text column for the
            // mapping to fill.
            var library = _sp.Webs[0].AddList("Documents", "Shared Documents", true);
            library.AddFolder("/Shared Documents", "Inbox");
            library.AddField("DocTitle", "Document title", "Text");
            var template = Template(ItemExistsCopyBehaviour.ReplaceItem);
            // The source Title is mapped onto DocTitle.
            template.FileSystemColumnMappings = new List<SKFieldMappingInfo>
            {
                new SKFieldMappingInfo { DestField = new SKField { InternalName = "DocTitle", FieldTypeAsString = "Text" }, MappedSourceFields = { new SKField { InternalName = "Title" } } }
            };
            // Items of the File content type are mapped to Report with the given id.
            template.ContentTypeMapping = new XmlDictionary<SKContentTypeBase, SKContentTypeBase>
            {
                { new SKContentTypeBase { Name = "File" }, new SKContentTypeBase { Name = "Report", Id = new SKContentTypeId("0x0101AB") } }
            };
            // A lone file row with no parent that points at the on-disk q1.txt; its
            // NameWithOutExtension, q1, is the value expected in DocTitle.
            var file = new SKFileSystemTree { ID = "f", Name = "q1.txt", NameWithOutExtension = "q1", Url = "q1.txt", FullUrl = Path.Combine(_root, "Reports", "q1.txt"), Size = 7, Type = SharePointSiteObject.FileSystemFile };

            // The URL passed ends in /Shared Documents/Inbox, so the item is created inside that
            // folder rather than at the library root.
            using (var importer = Factory(Run(ActionType.Migration)).GetInstance<ISKFileSystemToSPImporter>())
                await importer.StartImportFromFsToSP(new List<SKFileSystemTree> { file }, new Resource(SharePointSiteObject.Library) { ID = library.Id.ToString() },
                    _sp.BaseUrl + "/Shared Documents/Inbox", new ImportCopyOptionsMessage(), template);

            var item = library.GetItemByUrl("/Shared Documents/Inbox/q1.txt");
            // DocTitle receives q1, the name without extension, and the content type id is the
            // mapped one.
            Assert.Equal(("q1", "0x0101AB"), (item.Values["DocTitle"], item.Values["ContentTypeId"]));
        }

        // With the Office/PDF option a PDF's own document information fills the mapped column, and the post-check
        // warns where the target's column no longer holds it.
        [Fact]
        public async Task PdfPropertiesAreImportedAndCheckedAfterwards()
        {
            var library = _sp.Webs[0].AddList("Documents", "Shared Documents", true);
            library.AddField("DocTitle", "Document title", "Text");
            // The PDF is written into the temporary root, so Dispose removes it with the rest of
            // the tree.
            string path = Path.Combine(_root, "plan.pdf");
            using (var stream = File.Create(path))
            {
                // iTextSharp writes the document straight into the file stream; the title is added
                // before Open, and Close finishes the file.
                var document = new iTextSharp.text.Document();
                iTextSharp.text.pdf.PdfWriter.GetInstance(document, stream);
                document.AddTitle("Budget 2025");
                document.Open();
                document.Add(new iTextSharp.text.Paragraph("plan"));
                document.Close();
            }
            var template = Template(ItemExistsCopyBehaviour.ReplaceItem);
            template.FileSystemColumnMappings = new List<SKFieldMappingInfo>
            {
                new SKFieldMappingInfo { DestField = new SKField { InternalName = "DocTitle", FieldTypeAsString = "Text" }, MappedSourceFields = { new SKField { InternalName = "Title" } } }
            };
            // Size is read from the written file instead of being fixed, because iTextSharp
            // decides the PDF's length.
            var tree = new List<SKFileSystemTree> { new SKFileSystemTree { ID = "p", Name = "plan.pdf", NameWithOutExtension = "plan", Url = "plan.pdf", FullUrl = path, Size = new FileInfo(path).Length, Type = SharePointSiteObject.FileSystemFile } };
            var target = new Resource(SharePointSiteObject.Library) { ID = library.Id.ToString() };
            // CanExtractOfficeProperties makes the importer read the PDF's own properties, so its
            // title feeds the DocTitle mapping.
            var options = new ImportCopyOptionsMessage { CanExtractOfficeProperties = true };

            using (var importer = Factory(Run(ActionType.Migration)).GetInstance<ISKFileSystemToSPImporter>())
                await importer.StartImportFromFsToSP(tree, target, _sp.BaseUrl, options, template);
            var item = library.GetItemByUrl("/Shared Documents/plan.pdf");
            // The PDF's title, not its file name, fills DocTitle.
            Assert.Equal("Budget 2025", item.Values["DocTitle"]);

            // Changing the value on the server makes it differ from the file's title before the
            // post-check runs.
            item.Values["DocTitle"] = "Edited";
            var post = Run(ActionType.PostMigrationCheck);
            using (var check = Factory(post).GetInstance<ISkFileSystemPostMigration>())
                await check.StartFileSystemPostMigration(tree, target, _sp.BaseUrl, options, template);
            // The single file's row is a warning because the column no longer holds the imported
            // title.
            Assert.Equal(ItemMigrationStatus.Warning, post.ReportItems.Single().Status);
        }
    }
}
