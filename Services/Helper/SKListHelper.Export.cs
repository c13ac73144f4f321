/*
 * Reads the lists, fields and default view of a site from the server model and turns them into the
 * migrator's models. Each read of a server collection copies it to a local list under the server's
 * SyncRoot lock, and the projection runs after the lock is released. GetListsWithSize holds the
 * lock while it sums file sizes. System catalogs and hidden fields are filtered out here, not on
 * the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Helper
{
    public partial class SKListHelper
    {
        /// <summary>Fields SharePoint keeps for itself and no view shows.</summary>
        private static readonly string[] HiddenFields = { "FileRef" };

        /// <summary>Catalogs every web holds that are no user content.</summary>
        private static readonly string[] HiddenLists = { "_catalogs", "Style Library", "Site Assets", "FormServerTemplates", "SiteCollectionImages" };

        public Task<List<SKListBase>> GetLists(Connection connection, string siteUrl, bool skipHidden)
        {
            // A null connection falls back to the configured source connection.
            var web = Web(connection ?? MigrationConfig?.SourceConnection, siteUrl);
            List<SPList> lists;
            lock (web.Server.SyncRoot)
                lists = web.Lists.ToList();
            return Task.FromResult(lists
                .Select(SharePointRequest.ToModel)
                .Where(l => !skipHidden || !HiddenLists.Any(h => l.Url.Equals(h, StringComparison.OrdinalIgnoreCase) || l.Url.StartsWith(h + "/", StringComparison.OrdinalIgnoreCase)))
                .Select(l => new SKListBase { Id = l.Id, Title = l.Title, Url = l.Url, SiteUrl = l.SiteUrl, SPSiteObject = l.SPSiteObject, ItemCount = l.ItemCount })
                .ToList());
        }

        public async Task<List<SKListBase>> GetListsWithSize(Connection connection, string siteUrl)
        {
            // Lists come from GetLists with catalogs skipped. Each is then looked up again by id,
            // and the content lengths of its items' files are summed in bytes. A list that can no
            // longer be found, or has no files, gets size 0.
            var lists = await GetLists(connection, siteUrl, true);
            var web = Web(connection ?? MigrationConfig?.SourceConnection, siteUrl);
            lock (web.Server.SyncRoot)
            {
                foreach (var list in lists)
                    list.Size = web.GetListById(list.Id)?.Items.Sum(i => (long)(i.File?.Content?.Length ?? 0)) ?? 0;
            }
            return lists;
        }

        public Task<List<SKField>> GetListFields(SKListOrLibrary list, string siteUrl, Connection connection, bool withHidden)
        {
            // An empty siteUrl falls back to the list's own site.
            var web = Web(connection ?? MigrationConfig?.SourceConnection, string.IsNullOrEmpty(siteUrl) ? list.SiteUrl : siteUrl);
            var spList = SharePointRequest.List(web, list);
            List<SPField> fields;
            lock (web.Server.SyncRoot)
                fields = spList.Fields.ToList();
            // Only FileRef is marked hidden, so withHidden false drops FileRef and keeps every
            // other field.
            return Task.FromResult(fields
                .Select(f => new SKField
                {
                    Id = f.Id,
                    InternalName = f.InternalName,
                    DisplayName = f.Title,
                    FieldTypeAsString = f.TypeAsString,
                    Hidden = HiddenFields.Contains(f.InternalName, StringComparer.OrdinalIgnoreCase)
                })
                .Where(f => withHidden || !f.Hidden)
                .ToList());
        }

        /// <summary>
        /// The server keeps no view definitions, so each list has its default "All Items" view:
        /// for a library the name, modified date and editor, for a list the title, then every
        /// field added to the list.
        /// </summary>
        public Task<List<SKListViewDetail>> GetListViewDetail(Connection connection, string siteUrl, SKListOrLibrary list)
        {
            var web = Web(connection ?? MigrationConfig?.SourceConnection, string.IsNullOrEmpty(siteUrl) ? list.SiteUrl : siteUrl);
            var spList = SharePointRequest.List(web, list);
            var view = new SKListViewDetail { ViewName = "All Items" };
            lock (web.Server.SyncRoot)
            {
                // The fixed columns for a library or a list come first, followed by the fields not
                // inherited from the base type, in the list's own order.
                view.ViewFields.AddRange(spList.IsLibrary ? new[] { "FileLeafRef", "Modified", "Editor" } : new[] { "Title" });
                view.ViewFields.AddRange(spList.Fields.Where(f => !f.FromBaseType).Select(f => f.InternalName));
            }
            return Task.FromResult(new List<SKListViewDetail> { view });
        }
    }
}
