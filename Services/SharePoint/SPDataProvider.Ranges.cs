/*
 * Reads the provider's web for the Teams settings step: the chain of server-relative URLs from the
 * web up through its parents, and tables of list items limited to a Created or Modified date
 * range. Both table builders use the columns of ItemColumns followed by Created and Modified, all
 * typed as strings and captioned with the list's field titles, and fill their rows the same way;
 * InRange decides which items pass. Each list is read under the server's SyncRoot lock.
 * GetItemsBetweenRange runs on the thread pool and first turns the template message's range
 * settings into a filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Migration;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>
    /// What the Teams settings step reads: the webs a list's dependencies may be copied to, and the
    /// items of the chosen lists within a date range (exported to Excel).
    /// </summary>
    public partial class SPDataProvider
    {
        /// <summary>
        /// Collects this web's URL first, then each parent's, nearest first, until a web has no
        /// parent.
        /// </summary>
        public List<string> GetAccessibleParentWebs()
        {
            var urls = new List<string>();
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                for (var current = web; current != null; current = current.ParentWeb)
                    urls.Add(current.ServerRelativeUrl);
            }
            return urls;
        }

        /// <summary>
        /// Builds one table per list in lists, keyed by the list's title, so two lists with one
        /// title give two entries with the same key. A null lists gives an empty result; a list
        /// FindList cannot find throws and the tables already built are lost.
        /// </summary>
        public List<SKKeyValuePair<string, DataTable>> GetListItemsBetweenRange(IncreamentalCheck filter, List<Resource> lists)
        {
            var tables = new List<SKKeyValuePair<string, DataTable>>();
            var web = Web;
            foreach (var list in lists ?? new List<Resource>())
            {
                // The lock is taken per list, so other readers can run between lists.
                lock (web.Server.SyncRoot)
                {
                    var spList = FindList(web, list);
                    // FileRef keeps index 3, where callers read a row's URL.
                    var columns = ItemColumns.Concat(new[] { "Created", "Modified" }).ToList();
                    var table = new DataTable(spList.Title);
                    foreach (var name in columns)
                        table.Columns.Add(new DataColumn(name, typeof(string)) { Caption = spList.GetField(name)?.Title ?? name });
                    // Every item of the list is considered, in any folder, in the list's own
                    // order; only the date range narrows it.
                    foreach (var item in spList.Items.Where(i => InRange(i, filter)))
                    {
                        var row = table.NewRow();
                        row["ID"] = item.Id.ToString();
                        row["FileLeafRef"] = item.Name ?? (object)DBNull.Value;
                        row["Title"] = item.Values.TryGetValue("Title", out var title) ? title : (object)DBNull.Value;
                        row["FileRef"] = item.ServerRelativeUrl ?? $"{spList.RootFolderUrl}/DispForm.aspx?ID={item.Id}";
                        row["FSObjType"] = item.IsFolder ? "1" : "0";
                        row["Created"] = item.Values.TryGetValue("Created", out var created) ? created : (object)DBNull.Value;
                        row["Modified"] = item.Values.TryGetValue("Modified", out var modified) ? modified : (object)DBNull.Value;
                        table.Rows.Add(row);
                    }
                    tables.Add(new SKKeyValuePair<string, DataTable> { Key = spList.Title, Value = table });
                }
            }
            return tables;
        }

        /// <summary>
        /// Missing options mean no range filter, with Modified as the date field.
        /// </summary>
        public System.Threading.Tasks.Task<DataTable> GetItemsBetweenRange(SKModels.MessageType.ContentMigrationTemplateMessage options, List<string> itemIds, Resource list, string folderUrl, string viewId)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                var filter = new IncreamentalCheck
                {
                    IsFilterByRangeEnabled = options?.IsFilterByRangeEnabled ?? false,
                    FilterByRangeType = options?.FilterByRangeType ?? TimeStamps.Modified,
                    FilterRangeStartDate = options?.FilterRangeStartDate,
                    FilterRangeEndDate = options?.FilterRangeEndDate
                };
                var web = Web;
                lock (web.Server.SyncRoot)
                {
                    var spList = FindList(web, list);
                    // The items picked in the explorer when there are any, else those of the folder
                    // shown (the whole list below its root folder when none is named).
                    string folder = string.IsNullOrEmpty(folderUrl) ? null : spList.ResolveUrl(folderUrl);
                    var picked = new HashSet<string>(itemIds ?? new List<string>());
                    // Picked ids win: when itemIds holds any, only those items count and folderUrl
                    // is ignored. Ids are compared as decimal text, so "7" matches item 7 but "07"
                    // does not. With neither ids nor folder, every item of the list passes.
                    var items = spList.Items.Where(i => picked.Count > 0 ? picked.Contains(i.Id.ToString())
                                                                         : folder == null || InFolder(spList, i, folder));
                    var columns = ItemColumns.Concat(new[] { "Created", "Modified" }).ToList();
                    var table = new DataTable(spList.Title);
                    foreach (var name in columns)
                        table.Columns.Add(new DataColumn(name, typeof(string)) { Caption = spList.GetField(name)?.Title ?? name });
                    // The date range applies after the selection, so a picked item outside the
                    // range is still left out.
                    foreach (var item in items.Where(i => InRange(i, filter)))
                    {
                        var row = table.NewRow();
                        row["ID"] = item.Id.ToString();
                        row["FileLeafRef"] = item.Name ?? (object)DBNull.Value;
                        row["Title"] = item.Values.TryGetValue("Title", out var title) ? title : (object)DBNull.Value;
                        row["FileRef"] = item.ServerRelativeUrl ?? $"{spList.RootFolderUrl}/DispForm.aspx?ID={item.Id}";
                        row["FSObjType"] = item.IsFolder ? "1" : "0";
                        row["Created"] = item.Values.TryGetValue("Created", out var created) ? created : (object)DBNull.Value;
                        row["Modified"] = item.Values.TryGetValue("Modified", out var modified) ? modified : (object)DBNull.Value;
                        table.Rows.Add(row);
                    }
                    return table;
                }
            });
        }

        /// <summary>
        /// Without a range every item passes; with one, an item whose date is missing or unreadable
        /// is left out. The end date counts whole (a date without time takes in that day).
        /// </summary>
        private static bool InRange(SPListItem item, IncreamentalCheck filter)
        {
            if (filter == null || !filter.IsFilterByRangeEnabled)
                return true;
            // Any range type other than Created reads Modified.
            string field = filter.FilterByRangeType == TimeStamps.Created ? "Created" : "Modified";
            // The item's date is parsed with the invariant culture; a missing or unreadable value
            // excludes the item.
            if (!item.Values.TryGetValue(field, out var text) || !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return false;
            // The bounds are parsed with the current culture; an unreadable or null bound counts
            // as absent, so a range with only an end keeps everything up to it.
            bool hasStart = DateTime.TryParse(filter.FilterRangeStartDate, out var start);
            bool hasEnd = DateTime.TryParse(filter.FilterRangeEndDate, out var end);
            // An end at exactly midnight moves to the last tick of that day, so an end of day D at
            // 00:00 becomes D 23:59:59.9999999 and items from all of day D pass.
            if (hasEnd && end.TimeOfDay == TimeSpan.Zero)
                end = end.AddDays(1).AddTicks(-1);
            // Both bounds are inclusive.
            return (!hasStart || date >= start) && (!hasEnd || date <= end);
        }
    }
}
