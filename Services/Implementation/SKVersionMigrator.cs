/*
 * Reads the version history of one list item and returns it as labels with their numbers, marking
 * the last version as current. When the list or the item does not exist, InvalidOperationException
 * is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Implementation
{
    /// <summary>Reads version histories from the SharePoint server the site URL names.</summary>
    public class SKVersionMigrator : SharePointServiceBase, ISKVersionMigrator
    {
        public SKVersionMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task<List<SKVersionLabel>> GetVersionLabels(Connection connection, string siteUrl, Guid listId, string itemId)
        {
            var web = Web(connection ?? MigrationConfig?.SourceConnection, siteUrl);
            var list = web.GetListById(listId) ?? throw new InvalidOperationException($"List '{listId}' does not exist at site {web.Url}.");
            // itemId must be integer text, or int.Parse throws FormatException.
            var item = list.GetItemById(int.Parse(itemId)) ?? throw new InvalidOperationException($"Item {itemId} does not exist in list '{list.Title}'.");
            lock (web.Server.SyncRoot)
            {
                // The versions are copied under the lock, and the last one in the server's order
                // is taken as current. An item with no versions gives an empty list.
                var versions = item.Versions.ToList();
                return Task.FromResult(versions.Select(v => new SKVersionLabel
                {
                    VersionLabel = v.Label,
                    VersionNumber = v.Id,
                    IsCurrentVersion = v == versions.Last()
                }).ToList());
            }
        }
    }
}
