/*
 * Reads one list of the provider's web under the server's lock and turns it into the model the
 * list properties dialog shows. The id is tried first as a GUID against the web's lists, then as a
 * URL; a list found neither way throws InvalidOperationException.
 */
using System;
using System.Linq;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.SharePoint
{
    /// <summary>
    /// The properties of one list or library, as the list properties dialog shows them.
    /// </summary>
    public partial class SPDataProvider
    {
        public SKListBase GetListProperty(string id)
        {
            var web = Web;
            lock (web.Server.SyncRoot)
            {
                // A string that parses as a GUID but matches no list still falls through to the
                // URL lookup before the throw.
                var list = (Guid.TryParse(id, out var listId) ? web.Lists.FirstOrDefault(l => l.Id == listId) : null)
                           ?? web.GetListByUrl(id)
                           ?? throw new InvalidOperationException($"The list '{id}' does not exist at {web.Url}.");
                // ItemCount counts every entry of the list's Items, folders included.
                return new SKListBase
                {
                    Id = list.Id,
                    Title = list.Title,
                    Url = SharePointRequest.ToModel(list).Url,
                    SiteUrl = web.Url,
                    SPSiteObject = list.IsLibrary ? SharePointSiteObject.Library : SharePointSiteObject.List,
                    ItemCount = list.Items.Count
                };
            }
        }
    }
}
