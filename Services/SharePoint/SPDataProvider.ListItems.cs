using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>
    /// What the list item explorer shows: a list's default view and the rows of one of its
    /// folders, folders first.
    /// </summary>
    public partial class SPDataProvider
    {
        /// <summary>The columns every row has, in this order (callers read a row's URL at index 3).</summary>
        private static readonly string[] ItemColumns = { "ID", "FileLeafRef", "Title", "FileRef", "FSObjType" };

        public SKListViewDetail GetListView(Resource list)
        {
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                var spList = FindList(web, list);
                return new SKListViewDetail
                {
                    ViewId = spList.DefaultViewId.ToString("B").ToUpperInvariant(),
                    ViewName = spList.IsLibrary ? "All Documents" : "All Items",
                    ViewFields = spList.Fields.Where(f => !f.Hidden && !ItemColumns.Contains(f.InternalName, StringComparer.OrdinalIgnoreCase))
                                              .Select(f => f.InternalName).ToList()
                };
            }
        }

        public DataTable GetListItems(Resource list, string folderUrl, SKListViewDetail view)
        {
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                var spList = FindList(web, list);
                string folder = string.IsNullOrEmpty(folderUrl) ? spList.RootFolderUrl : spList.ResolveUrl(folderUrl);
                if (!spList.FolderExists(folder))
                    throw new InvalidOperationException($"File Not Found. The folder '{folder}' does not exist.");

                var columns = ItemColumns.Concat((view?.ViewFields ?? new List<string>()).Where(f => !ItemColumns.Contains(f, StringComparer.OrdinalIgnoreCase))).ToList();
                var table = new DataTable(spList.Title);
                // The explorer goes up folder by folder and stops at the list's root folder.
                table.ExtendedProperties["RootFolderUrl"] = spList.RootFolderUrl;
                foreach (var name in columns)
                    table.Columns.Add(new DataColumn(name, typeof(string)) { Caption = spList.GetField(name)?.Title ?? name });

                var items = spList.Items.Where(i => InFolder(spList, i, folder))
                                  .OrderByDescending(i => i.IsFolder).ThenBy(i => i.Name, StringComparer.OrdinalIgnoreCase);
                foreach (var item in items)
                {
                    var row = table.NewRow();
                    foreach (var name in columns)
                    {
                        switch (name)
                        {
                            case "ID": row[name] = item.Id.ToString(); break;
                            case "FSObjType": row[name] = item.IsFolder ? "1" : "0"; break;
                            case "FileLeafRef": row[name] = item.Name ?? (object)DBNull.Value; break;
                            // A plain item has no file: its address is its display form's.
                            case "FileRef": row[name] = item.ServerRelativeUrl ?? $"{spList.RootFolderUrl}/DispForm.aspx?ID={item.Id}"; break;
                            default: row[name] = item.Values.TryGetValue(name, out var value) && value != null ? value : (object)DBNull.Value; break;
                        }
                    }
                    table.Rows.Add(row);
                }
                return table;
            }
        }

        /// <summary>
        /// Deletes the given items (file reference -> item id) of the list; a folder goes with what
        /// it holds. Returns the items that could not be deleted, one a line (empty when all went).
        /// </summary>
        public System.Threading.Tasks.Task<string> DeleteListItems(Resource list, Dictionary<string, string> itemUrls)
        {
            var web = Web;
            var failed = new List<string>();
            lock (web.Server.SyncRoot)
            {
                var spList = FindList(web, list);
                foreach (var item in itemUrls ?? new Dictionary<string, string>())
                {
                    if (!int.TryParse(item.Value, out var id) || !spList.DeleteItem(id))
                        failed.Add($"{item.Key}: the item does not exist.");
                }
            }
            return System.Threading.Tasks.Task.FromResult(string.Join(Environment.NewLine, failed));
        }

        /// <summary>Plain items sit in the root folder; folders and files in the folder their URL names.</summary>
        private static bool InFolder(SPList list, SPListItem item, string folder)
        {
            if (item.ServerRelativeUrl == null)
                return folder.Equals(list.RootFolderUrl, StringComparison.OrdinalIgnoreCase);
            int cut = item.ServerRelativeUrl.LastIndexOf('/');
            return cut > 0 && item.ServerRelativeUrl.Substring(0, cut).Equals(folder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The list a resource names: by id, else by URL or title. Throws when it is gone.</summary>
        private static SPList FindList(SPWeb web, Resource list)
        {
            SPList found = null;
            if (Guid.TryParse(list?.ID, out var id))
                found = web.GetListById(id);
            found = found ?? web.GetListByUrl(list?.Url) ?? web.GetListByUrl(list?.Name);
            return found ?? throw new InvalidOperationException($"List '{list?.Name ?? list?.ID}' does not exist at site {web.Url}.");
        }
    }
}
