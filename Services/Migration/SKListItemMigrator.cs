/*
 * Reads, creates, updates and deletes items of a destination list through the shared server
 * object. Deleting swallows failures and reports false, while create-or-update lets a missing item
 * or a server error reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.ListContentMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Reads, writes and deletes the items of a destination list.</summary>
    public class SKListItemMigrator : SharePointServiceBase, ISKListItemMigrator
    {
        public SKListItemMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task<bool> DeleteItem(Connection connection, string siteUrl, SKListOrLibrary destList, string itemId)
        {
            try
            {
                var list = SharePointRequest.List(Web(connection, siteUrl), destList);
                // A non-numeric id fails TryParse and returns false without touching the list. For
                // example, "12" deletes item 12 and "abc" deletes nothing.
                return Task.FromResult(int.TryParse(itemId, out int id) && list.DeleteItem(id));
            }
            catch (Exception ex)
            {
                Logger?.LogException(ex, $"DeleteItem: While deleting item '{itemId}' of '{destList?.Title}', following exception occurred: ");
                return Task.FromResult(false);
            }
        }

        public Task<List<XmlNode>> GetListItems(Connection connection, string siteUrl, SKListOrLibrary destList)
        {
            var web = Web(connection, siteUrl);
            var list = SharePointRequest.List(web, destList);
            // ToList runs the whole enumeration and conversion to rows while the lock is held.
            lock (web.Server.SyncRoot)
                return Task.FromResult(list.Items.Select(i => i.ToRow()).ToList());
        }

        public Task<int> CreateOrUpdateItem(Connection connection, string siteUrl, SKListOrLibrary destList, List<SKListItemFieldInfo> fieldValues, int itemId = 0)
        {
            var list = SharePointRequest.List(Web(connection, siteUrl), destList);
            var values = SharePointRequest.ServerValues(list, fieldValues);
            // A new item gets one value per column name, compared without case, and the last value
            // wins: "Title" = "A" and "title" = "B" become a single entry keyed "Title" with the
            // value "B".
            if (itemId == 0)
                return Task.FromResult(list.AddItem(values.GroupBy(v => v.Key, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Last().Value)).Id);
            // Updating an id that is absent from the list throws instead of creating a new item.
            var item = list.GetItemById(itemId) ?? throw new InvalidOperationException($"Item {itemId} does not exist in '{destList.Title}'.");
            item.SetValues(values);
            return Task.FromResult(item.Id);
        }
    }
}
