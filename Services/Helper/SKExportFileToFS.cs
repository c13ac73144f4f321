using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Helper
{
    /// <summary>Reads the rows of a source library for an export, from the server its site URL names.</summary>
    public class SKExportFileToFS : SharePointServiceBase, ISKExportFileToFS
    {
        private static readonly Regex ReservedName = new Regex("^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])$", RegexOptions.IgnoreCase);

        public SKExportFileToFS(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public bool CheckRestrictedFileFolderName(string name, bool isFile)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;
            string trimmed = name.Trim();
            // Windows refuses "CON.txt" as it refuses "CON".
            if (isFile && trimmed.Contains("."))
                trimmed = trimmed.Substring(0, trimmed.IndexOf('.'));
            return ReservedName.IsMatch(trimmed);
        }

        public List<XmlNode> GetSchemaOfAllItemsinLibrary(SKListOrLibrary library, SKMigrationTemplate template)
        {
            var list = SharePointRequest.List(Web(MigrationConfig?.SourceConnection, library.SiteUrl), library);
            return SKListItemHelper.Rows(list, template?.ListCopyOption, int.MinValue, int.MaxValue);
        }

        public List<XmlNode> GetSchemaOfSelectedItemsInList(List<string> itemIds, SKListOrLibrary list, string folderUrl, string viewId, IncreamentalCheck filter)
        {
            var spList = SharePointRequest.List(Web(MigrationConfig?.SourceConnection, list.SiteUrl), list);
            var ids = new HashSet<int>((itemIds ?? new List<string>()).Select(id => int.TryParse(id, out int n) ? n : -1));
            List<int> wanted;
            lock (spList.Web.Server.SyncRoot)
            {
                var chosen = spList.Items.Where(i => ids.Contains(i.Id)).ToList();
                var folders = chosen.Where(i => i.IsFolder && i.ServerRelativeUrl != null).Select(i => i.ServerRelativeUrl + "/").ToList();
                wanted = spList.Items.Where(i => ids.Contains(i.Id)
                                                 || (i.ServerRelativeUrl != null && folders.Any(f => i.ServerRelativeUrl.StartsWith(f, StringComparison.OrdinalIgnoreCase))))
                                     .Select(i => i.Id).ToList();
            }
            var rows = SKListItemHelper.Rows(spList, ToOption(filter), int.MinValue, int.MaxValue);
            return rows.Where(r => wanted.Contains(int.Parse(r.Attributes["ows_ID"].Value))).ToList();
        }

        private static ListCopyOption ToOption(IncreamentalCheck filter)
        {
            if (filter == null)
                return null;
            DateTime.TryParse(filter.FilterRangeStartDate, CultureInfo.CurrentCulture, DateTimeStyles.None, out var start);
            DateTime.TryParse(filter.FilterRangeEndDate, CultureInfo.CurrentCulture, DateTimeStyles.None, out var end);
            return new ListCopyOption
            {
                AdvancedFilterType = filter.AdvancedFilterType,
                IsFilterByRangeEnabled = filter.IsFilterByRangeEnabled,
                FilterByRangeType = filter.FilterByRangeType,
                FilterRangeStartDate = start,
                FilterRangeEndDate = end,
                CAMLQuery = filter.CAMLQuery,
                CanIncludeMissingFolders = filter.CanIncludeMissingFolders
            };
        }
    }
}
