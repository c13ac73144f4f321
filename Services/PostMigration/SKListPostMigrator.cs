/*
 * Reads each source list from the current source web, finds its copy in the current destination
 * web and sends one Read row. The row fails when the copy is absent, warns when the item counts
 * differ and succeeds when they match. Both CurrentSourceWeb and CurrentDestinationWeb must be set
 * before the call. The work runs synchronously, so the returned task is already complete.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.PostMigration
{
    /// <summary>
    /// Compares each source list with the list where the copy puts it in the run's destination web: at the
    /// list URL the check dialog gives for a list checked on its own, else at the source's URL.
    /// </summary>
    public class SKListPostMigrator : SKMigratorBase, ISKListPostMigrator
    {
        public SKListPostMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task StartPostMigrationCheckForLists(List<Resource> sourceLists)
        {
            var config = OMigrationConfigPackage;
            var srcWeb = SharePointRequest.Web(config.SourceConnection, config.CurrentSourceWeb.SiteUrl);
            var destWeb = SharePointRequest.Web(config.DestinationConnection, config.CurrentDestinationWeb.SiteUrl);
            // The dialog's list URL applies only when exactly one list is checked; with several,
            // each copy is sought at its source URL.
            string listUrl = sourceLists?.Count == 1 ? config.PreCheckConfiguration?.ListUrl?.Trim() : null;
            foreach (var resource in sourceLists ?? new List<Resource>())
            {
                config.CancellationToken.ThrowIfCancellationRequested();
                var source = (Guid.TryParse(resource.ID, out var id) ? srcWeb.GetListById(id) : null) ?? srcWeb.GetListByUrl(resource.Url ?? resource.Name);
                // A list found neither by ID nor by URL or name gets no row.
                if (source == null)
                    continue;
                var srcModel = SharePointRequest.ToModel(source);
                var copy = destWeb.GetListByUrl(string.IsNullOrEmpty(listUrl) ? srcModel.Url : listUrl);
                var kind = source.IsLibrary ? SharePointSiteObject.Library : SharePointSiteObject.List;
                var row = MigrationHelper.CreateItemDetails(source.Title, kind.ToString(), kind, config, srcWeb.Url, destWeb.Url,
                    sourceObjectId: source.Id, destinationObjectId: copy?.Id, sourceObjectPath: srcModel.AbsoluteUrl);
                row.Action = MigrateAction.Read;
                int srcCount, destCount;
                // Each count is read under its own server's lock, and the destination count is
                // read only when a copy exists.
                lock (srcWeb.Server.SyncRoot)
                    srcCount = source.Items.Count;
                if (copy == null)
                    MigrationHelper.ItemErrorStatusInitializer(row, $"The {kind.ToString().ToLowerInvariant()} '{source.Title}' is not in the destination.");
                else
                {
                    lock (destWeb.Server.SyncRoot)
                        destCount = copy.Items.Count;
                    row.DestinationPath = copy.Web.Server.BaseUrl + copy.RootFolderUrl;
                    // With 12 source items and 10 destination items the row warns "The source has
                    // 12 item(s), the destination 10."; only equal counts succeed.
                    if (destCount != srcCount)
                        MigrationHelper.ItemWarningInitializer(row, $"The source has {srcCount} item(s), the destination {destCount}.");
                    else
                        MigrationHelper.ItemSuccessInitializer(row, $"{srcCount} item(s) in both.");
                }
                config.NotifyItemTransferred(row);
            }
            return Task.CompletedTask;
        }
    }
}
