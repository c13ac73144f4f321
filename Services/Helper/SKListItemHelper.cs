/*
 * Changes settings and item state on a destination list: it turns versioning on or off and marks
 * migrated items as records. The versioning and record flags on server objects are set under the
 * server's SyncRoot lock.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Alfresco.Models;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Helper
{
    /// <summary>List settings and item declarations on a destination list.</summary>
    public partial class SKListItemHelper : SharePointServiceBase, ISKListItemHelper
    {
        public SKListItemHelper(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task ToggleLibVersioning(SKListOrLibrary destList, Connection connection, string siteUrl, bool enableVersioning)
        {
            var web = Web(connection, string.IsNullOrEmpty(siteUrl) ? destList.SiteUrl : siteUrl);
            var list = SharePointRequest.List(web, destList);
            // Both the server list and the passed model are updated, so later code that reads
            // destList sees the new setting.
            lock (web.Server.SyncRoot)
                list.EnableVersioning = enableVersioning;
            destList.EnableVersioning = enableVersioning;
            return Task.CompletedTask;
        }

        /// <summary>
        /// A source node carrying records-management properties (rma:*) is a record, so the
        /// destination item is declared a record too; anything else is left as it is.
        /// </summary>
        public Task SetItemAsRecord(object sourceItem, int destItemId, SKListOrLibrary destList, string destSiteUrl, string srcSiteUrl)
        {
            // Only an Alfresco Node can be a record. It counts as one when its type, or any of its
            // property keys, starts with "rma:", compared case-sensitively. Any other object, or
            // id 0, leaves the item untouched.
            bool isRecord = sourceItem is Node node && (node.NodeType?.StartsWith("rma:") == true || node.Properties?.Keys.Any(k => k.StartsWith("rma:")) == true);
            if (!isRecord || destItemId == 0)
                return Task.CompletedTask;
            var web = Web(null, string.IsNullOrEmpty(destSiteUrl) ? destList.SiteUrl : destSiteUrl);
            var item = SharePointRequest.List(web, destList).GetItemById(destItemId);
            // A destination item that no longer exists is skipped without an error.
            if (item != null)
            {
                lock (web.Server.SyncRoot)
                    item.IsRecord = true;
                // The declaration stamp is the current UTC time, in the same format UtcText
                // produces, not the source's own declaration time.
                item.SetValues(new[] { new System.Collections.Generic.KeyValuePair<string, string>("_vti_ItemDeclaredRecord", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)) });
            }
            return Task.CompletedTask;
        }
    }
}
