/*
 * Reads list items as XML rows for export, either all at once or in windows of ids, and decides
 * which versions of an item are migrated. Rows is the common reader: it takes the items in an id
 * range, in id order, and applies the template's date-range filter. GetLargeListItemsByBatch
 * advances the caller's SKListItemPosition, so repeated calls walk the list window by window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Helper
{
    public partial class SKListItemHelper
    {
        public List<XmlNode> GetListItems(SKListOrLibrary list, Connection connection, SKMigrationTemplate template)
        {
            var spList = SharePointRequest.List(Web(connection ?? MigrationConfig?.SourceConnection, list.SiteUrl), list);
            // The range int.MinValue to int.MaxValue covers every id, so the whole list is read in
            // one pass.
            return Rows(spList, template?.ListCopyOption, int.MinValue, int.MaxValue);
        }

        public Task<List<XmlNode>> GetLargeListItemsByBatch(SKListOrLibrary list, ExportOptions exportOptions, SKListItemPosition position, SKMigrationTemplate template, List<SKField> fields)
        {
            // The configured source connection is always used here, not a passed one.
            var spList = SharePointRequest.List(Web(MigrationConfig?.SourceConnection, list.SiteUrl), list);
            var rows = new List<XmlNode>();
            // Ranges of ids are read until one holds rows that pass the filter or the list ends.
            while (rows.Count == 0 && position.startId <= position.MaxIDInList)
            {
                // With startId 1 and a limit L, ids 1 to L are read, startId becomes L+1 and the
                // position records p_ID=L.
                int endId = position.startId + SKConstant.ExportLargeItemLimit - 1;
                rows = Rows(spList, template?.ListCopyOption, position.startId, endId);
                position.startId = endId + 1;
                position.ListItemCollectionPosition = "Paged=TRUE&p_ID=" + endId;
            }
            return Task.FromResult(rows);
        }

        public Tuple<int, int> GetMinAndMaxItemId(Connection connection, string siteUrl, Guid listId)
        {
            var web = Web(connection ?? MigrationConfig?.SourceConnection, siteUrl);
            var spList = web.GetListById(listId) ?? throw new InvalidOperationException($"List '{listId}' does not exist at site {web.Url}.");
            lock (web.Server.SyncRoot)
                return spList.Items.Count == 0 ? Tuple.Create(0, 0) : Tuple.Create(spList.Items.Min(i => i.Id), spList.Items.Max(i => i.Id));
        }

        public List<ItemVersionInfo> GetAllItemVersions(List<SKVersionLabel> versions, bool includeMinorVersions, int versionCount, bool allVersions)
        {
            // Versions are ordered by their packed number, where number/512 is the major part and
            // number%512 the minor part: 1 is 0.1, 512 is 1.0 and 513 is 1.1.
            var ordered = (versions ?? new List<SKVersionLabel>()).OrderBy(v => v.VersionNumber).ToList();
            // Without minor versions, the majors are kept along with the current and the newest
            // version, so a draft on top survives. Of 1, 512 and 513, only 512 and 513 stay.
            var kept = ordered.Where(v => includeMinorVersions || v.VersionNumber % 512 == 0 || v.IsCurrentVersion || v == ordered.Last()).ToList();
            // A positive versionCount keeps only that many of the newest versions unless
            // allVersions is set. A count of 0 or less keeps them all.
            if (!allVersions && versionCount > 0 && kept.Count > versionCount)
                kept = kept.Skip(kept.Count - versionCount).ToList();
            return kept.Select(v => new ItemVersionInfo
            {
                VersionNumber = v.VersionNumber,
                MajorVersionValue = v.VersionNumber / 512,
                MinorVersionValue = v.VersionNumber % 512,
                IsDeletedVersion = v.IsDeleted
            }).ToList();
        }

        /// <summary>
        /// Rows of the items with ids from fromId to toId that pass the option's date range (on
        /// Created or Modified). A CAML query filter is not evaluated by the server stand-in, so
        /// under it every item passes.
        /// </summary>
        internal static List<XmlNode> Rows(SPList list, ListCopyOption option, int fromId, int toId)
        {
            List<SPListItem> items;
            lock (list.Web.Server.SyncRoot)
                items = list.Items.Where(i => i.Id >= fromId && i.Id <= toId).OrderBy(i => i.Id).ToList();
            // The date filter applies only in OldVersionMode with range filtering on. Folders pass
            // whatever their date when CanIncludeMissingFolders is set, and items without the
            // stamp fail.
            if (option != null && option.IsFilterByRangeEnabled && option.AdvancedFilterType == AdvancedFilterType.OldVersionMode)
            {
                string field = option.FilterByRangeType == TimeStamps.Created ? "Created" : "Modified";
                items = items.Where(i => (option.CanIncludeMissingFolders && i.IsFolder) || InRange(i.Values.TryGetValue(field, out var stamp) ? stamp : null, option)).ToList();
            }
            return items.Select(i => i.ToRow()).ToList();
        }

        private static bool InRange(string value, ListCopyOption option)
        {
            // A missing or unparsable stamp counts as out of range. A value without an offset is
            // read as UTC, and only calendar dates are compared, so any time on the start day
            // passes too.
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date))
                return false;
            // The end date counts as a whole day.
            return date.Date >= option.FilterRangeStartDate.Date && date.Date <= option.FilterRangeEndDate.Date;
        }
    }
}
