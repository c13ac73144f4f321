using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.PreMigration
{
    /// <summary>Checks, before a web copy, what would happen to each selected web; nothing is written.</summary>
    public class SKWebPreMigrator : SKMigratorBase, ISKWebPreMigrator
    {
        public SKWebPreMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// One row a web (the copy puts it under the destination web, at the URL name the check
        /// dialog gives for a web checked on its own, else at the source's last URL segment): failed
        /// when the source no longer holds it; a warning when the destination already has a web there
        /// (the copy reuses or skips it); ready otherwise, with the number of lists and sub-sites to copy.
        /// </summary>
        public Task StartWebsPreMigration(List<Resource> sourceWebs)
        {
            var config = OMigrationConfigPackage;
            string destParentUrl = config.CurrentDestinationWeb.SiteUrl.TrimEnd('/');
            string urlName = sourceWebs?.Count == 1 ? config.PreCheckConfiguration?.SourceWebUrlName?.Trim() : null;
            foreach (var resource in sourceWebs ?? new List<Resource>())
            {
                config.CancellationToken.ThrowIfCancellationRequested();
                string url = resource.SiteUrl ?? resource.Url;
                var row = MigrationHelper.CreateItemDetails(resource.Name, "Web", SharePointSiteObject.Web, config, url, destParentUrl, sourceObjectPath: url);
                try
                {
                    var server = SharePointServer.At(url);
                    var source = server?.FindWeb(url);
                    if (source == null)
                        MigrationHelper.ItemErrorStatusInitializer(row, $"The web '{url}' does not exist in the source.");
                    else
                    {
                        string destUrl = destParentUrl + "/" + (string.IsNullOrEmpty(urlName) ? SKWebMigrator.Leaf(source) : urlName);
                        row.DestinationPath = destUrl;
                        int lists, subWebs;
                        lock (server.SyncRoot)
                        {
                            lists = source.Lists.Count(l => !l.Hidden);
                            subWebs = server.Webs.Count(w => w.ParentWeb == source);
                        }
                        if (SharePointServer.At(destUrl)?.FindWeb(destUrl) != null)
                            MigrationHelper.ItemWarningInitializer(row, $"A web already exists at {destUrl}; {lists} list(s) and {subWebs} sub-site(s) will be copied into it.");
                        else
                            MigrationHelper.ItemSuccessInitializer(row, $"{lists} list(s) and {subWebs} sub-site(s) to copy.");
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
