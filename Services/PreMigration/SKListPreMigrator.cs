using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.PreMigration
{
    /// <summary>Checks, before a list copy, what would happen to each selected list or library; nothing is written.</summary>
    public class SKListPreMigrator : SKMigratorBase, ISKListPreMigrator
    {
        public SKListPreMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// One row a list: failed when the source web no longer holds it; a warning when the
        /// destination web already has a list where the copy puts it (at the list URL the check dialog
        /// gives for a list checked on its own, else at the source's URL; the copy merges into it or
        /// skips it); ready otherwise, with the number of items to copy.
        /// </summary>
        public Task ListsPreMigrationCheck(List<Resource> sourceLists)
        {
            var config = OMigrationConfigPackage;
            var srcWeb = SharePointRequest.Web(config.SourceConnection, config.CurrentSourceWeb.SiteUrl);
            var destWeb = SharePointRequest.Web(config.DestinationConnection, config.CurrentDestinationWeb.SiteUrl);
            string listUrl = sourceLists?.Count == 1 ? config.PreCheckConfiguration?.ListUrl?.Trim() : null;
            foreach (var resource in sourceLists ?? new List<Resource>())
            {
                config.CancellationToken.ThrowIfCancellationRequested();
                var kind = resource.NodeType == SharePointSiteObject.Library ? SharePointSiteObject.Library : SharePointSiteObject.List;
                var row = MigrationHelper.CreateItemDetails(resource.Name, kind.ToString(), kind, config, config.CurrentSourceWeb.SiteUrl, config.CurrentDestinationWeb.SiteUrl,
                    sourceObjectPath: resource.Url);
                try
                {
                    var source = (Guid.TryParse(resource.ID, out var id) ? srcWeb?.GetListById(id) : null) ?? srcWeb?.GetListByUrl(resource.Url ?? resource.Name);
                    if (source == null)
                        MigrationHelper.ItemErrorStatusInitializer(row, $"'{resource.Name}' does not exist in the source site.");
                    else if (destWeb == null)
                        MigrationHelper.ItemErrorStatusInitializer(row, $"The destination site {config.CurrentDestinationWeb.SiteUrl} cannot be reached.");
                    else
                    {
                        var copy = destWeb.GetListByUrl(string.IsNullOrEmpty(listUrl) ? SharePointRequest.ToModel(source).Url : listUrl);
                        int count;
                        lock (srcWeb.Server.SyncRoot)
                            count = source.Items.Count;
                        if (copy != null)
                            MigrationHelper.ItemWarningInitializer(row, $"'{copy.Title}' already exists in the destination site; {count} item(s) will be copied into it.");
                        else
                            MigrationHelper.ItemSuccessInitializer(row, $"{count} item(s) to copy.");
                    }
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    config.Logger?.LogException(ex, $"PreMigration: While checking '{resource.Name}', following exception occurred: ");
                    MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                }
                config.NotifyItemTransferred(row);
            }
            return Task.CompletedTask;
        }
    }
}
