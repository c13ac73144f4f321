/*
 * Collects the attachment names and URLs of chosen items in a list, reading all of them under the
 * server's SyncRoot lock. Ids that match no item are skipped, and a null id list gives an empty
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Helper
{
    /// <summary>Reads list attachments from the SharePoint server the site URL names.</summary>
    public class SKListToExcelHelper : SharePointServiceBase, ISKListToExcelHelper
    {
        public SKListToExcelHelper(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public List<SKAttachment> GetAttachmentsInfo(Connection connection, string siteUrl, SKListOrLibrary list, List<int> itemIds)
        {
            var web = Web(connection ?? MigrationConfig?.SourceConnection, siteUrl);
            var spList = SharePointRequest.List(web, list);
            var result = new List<SKAttachment>();
            lock (web.Server.SyncRoot)
            {
                foreach (int id in itemIds ?? new List<int>())
                {
                    var item = spList.GetItemById(id);
                    if (item == null)
                        continue;
                    // Adds one entry per attachment name on the item. For item 7 holding 'a.txt',
                    // the URL is the server base URL followed by the list root folder combined
                    // with 'Attachments/7/a.txt'.
                    result.AddRange(item.Attachments.Keys.Select(name => new SKAttachment
                    {
                        ItemId = id,
                        Name = name,
                        // Absolute, as the Lists web service gives attachment URLs.
                        Url = web.Server.BaseUrl + SPWeb.Combine(spList.RootFolderUrl, "Attachments/" + id + "/" + name)
                    }));
                }
            }
            return result;
        }
    }
}
