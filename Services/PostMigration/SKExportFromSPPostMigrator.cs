using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.PostMigration
{
    /// <summary>
    /// The post-check of an export to the file system: finds what was exported from SharePoint in
    /// the export's target folder and reports whether each object is there. A web is its folder
    /// (named after it, with ExportOptions.ReplaceWith for the characters a file name can't hold);
    /// a library is its folder with its folders and files below it (the files straight in the target
    /// with ExportOptions.IsContent); a list is its spreadsheet (title.xlsx) or its folder.
    /// </summary>
    public class SKExportFromSPPostMigrator : SKMigratorBase
    {
        public SKExportFromSPPostMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>The selected webs, lists and libraries, looked for in options.Target.</summary>
        public Task StartPostExport(List<Resource> resources, ExportOptions options)
        {
            foreach (var resource in resources ?? new List<Resource>())
            {
                OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                var siteUrl = resource.SiteUrl ?? OMigrationConfigPackage.CurrentSourceWeb?.SiteUrl;
                var name = SKHelper.ReplaceSpecialChar(resource.Name, options?.ReplaceWith);
                if (resource.NodeType == SharePointSiteObject.List || resource.NodeType == SharePointSiteObject.Library)
                {
                    var list = FindList(SharePointRequest.Web(OMigrationConfigPackage.SourceConnection, siteUrl), resource);
                    CheckList(list, resource.NodeType, siteUrl, options?.Target, options, null);
                }
                else
                    Report(resource.Name, resource.NodeType, siteUrl, Path.Combine(options?.Target ?? string.Empty, name ?? string.Empty), isFolder: true);
            }
            return Task.CompletedTask;
        }

        /// <summary>The chosen items (the items pane's ID column) of one list or library, looked for in targetPath.</summary>
        public Task PostExportContent(List<string> itemIds, Resource list, string siteUrl, string viewId, string targetPath, ExportOptions options)
        {
            var spList = FindList(SharePointRequest.Web(OMigrationConfigPackage.SourceConnection, siteUrl), list);
            var ids = new HashSet<int>((itemIds ?? new List<string>()).Select(i => int.TryParse(i, out var n) ? n : -1));
            CheckList(spList, list?.NodeType ?? SharePointSiteObject.List, siteUrl, targetPath, options, ids);
            return Task.CompletedTask;
        }

        /// <summary>A list's spreadsheet, or a library's items (only those of ids when given).</summary>
        private void CheckList(SPList list, SharePointSiteObject nodeType, string siteUrl, string target, ExportOptions options, HashSet<int> ids)
        {
            target = target ?? string.Empty;
            var cleanTitle = SKHelper.ReplaceSpecialChar(list.Title, options?.ReplaceWith);
            if (!list.IsLibrary)
            {
                var sheet = Path.Combine(target, cleanTitle + ".xlsx");
                Report(list.Title, nodeType, siteUrl, File.Exists(sheet) ? sheet : Path.Combine(target, cleanTitle), isFolder: !File.Exists(sheet));
                return;
            }
            var root = options != null && options.IsContent ? target : Path.Combine(target, cleanTitle);
            if (ids == null)
                Report(list.Title, nodeType, siteUrl, root, isFolder: true);
            List<SPListItem> items;
            lock (list.Web.Server.SyncRoot)
                items = list.Items.Where(i => i.ServerRelativeUrl != null && (ids == null || ids.Contains(i.Id))).ToList();
            foreach (var item in items)
            {
                OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                var relative = item.ServerRelativeUrl.Substring(list.RootFolderUrl.Length).TrimStart('/')
                    .Split('/').Select(p => SKHelper.ReplaceSpecialChar(p, options?.ReplaceWith));
                Report(item.Name, item.IsFolder ? SharePointSiteObject.Folder : SharePointSiteObject.File, siteUrl,
                    Path.Combine(new[] { root }.Concat(relative).ToArray()), item.IsFolder);
            }
        }

        /// <summary>A Read row: found when the folder (or file) is at path.</summary>
        private void Report(string title, SharePointSiteObject kind, string siteUrl, string path, bool isFolder)
        {
            var row = MigrationHelper.CreateItemDetails(title, kind.ToString(), kind, OMigrationConfigPackage, siteUrl, path);
            row.Action = MigrateAction.Read;
            row.DestinationPath = path;
            if (isFolder ? Directory.Exists(path) : File.Exists(path))
                MigrationHelper.ItemSuccessInitializer(row, $"'{title}' is in '{path}'.");
            else
                MigrationHelper.ItemErrorStatusInitializer(row, $"'{title}' is not in '{path}'.");
            OMigrationConfigPackage.NotifyItemTransferred(row);
        }

        private static SPList FindList(SPWeb web, Resource list)
        {
            return (Guid.TryParse(list?.ID, out var id) ? web.Server.Webs.SelectMany(w => w.Lists).FirstOrDefault(l => l.Id == id) : null)
                   ?? web.GetListByUrl(list?.Url ?? list?.Name)
                   ?? throw new InvalidOperationException($"The list '{list?.Name}' does not exist at {web.Url}.");
        }
    }
}
