using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.PostMigration
{
    /// <summary>Checks, after a web copy, that each selected web stands in the destination with its lists.</summary>
    public class SKWebPostMigrator : SKMigratorBase, IWebPostMigration
    {
        public SKWebPostMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// One row a web, looked for under the destination web where the copy puts it: at the URL name
        /// the check dialog gives for a web checked on its own, else at the source's last URL segment.
        /// Failed when it is not there; a warning naming the source's lists it lacks
        /// (by list URL); successful otherwise.
        /// </summary>
        public Task StartWebsPostMigration(List<Resource> sourceWebs)
        {
            var config = OMigrationConfigPackage;
            string destParentUrl = config.CurrentDestinationWeb.SiteUrl.TrimEnd('/');
            string urlName = sourceWebs?.Count == 1 ? config.PreCheckConfiguration?.SourceWebUrlName?.Trim() : null;
            foreach (var resource in sourceWebs ?? new List<Resource>())
            {
                config.CancellationToken.ThrowIfCancellationRequested();
                string url = resource.SiteUrl ?? resource.Url;
                var row = MigrationHelper.CreateItemDetails(resource.Name, "Web", SharePointSiteObject.Web, config, url, destParentUrl, sourceObjectPath: url);
                row.Action = MigrateAction.Read;
                try
                {
                    var source = SharePointServer.At(url)?.FindWeb(url)
                                 ?? throw new InvalidOperationException($"The web '{url}' does not exist in the source.");
                    string destUrl = destParentUrl + "/" + (string.IsNullOrEmpty(urlName) ? SKWebMigrator.Leaf(source) : urlName);
                    row.DestinationPath = destUrl;
                    var copy = SharePointServer.At(destUrl)?.FindWeb(destUrl);
                    if (copy == null)
                        MigrationHelper.ItemErrorStatusInitializer(row, $"The web '{source.Title}' is not in the destination ({destUrl}).");
                    else
                    {
                        List<string> missing;
                        lock (source.Server.SyncRoot)
                            missing = source.Lists.Where(l => !l.Hidden)
                                .Where(l => copy.Lists.All(c => !string.Equals(Tail(c.RootFolderUrl, copy), Tail(l.RootFolderUrl, source), StringComparison.OrdinalIgnoreCase)))
                                .Select(l => l.Title).ToList();
                        if (missing.Count > 0)
                            MigrationHelper.ItemWarningInitializer(row, $"These lists are not in the destination web: {string.Join(", ", missing)}");
                        else
                            MigrationHelper.ItemSuccessInitializer(row);
                    }
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    config.Logger?.LogException(ex, $"PostMigration: While checking '{resource.Name}', following exception occurred: ");
                    MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                }
                config.NotifyItemTransferred(row);
            }
            return Task.CompletedTask;
        }

        /// <summary>A list's root folder relative to its web ("Lists/Tasks", "Shared Documents").</summary>
        private static string Tail(string rootFolderUrl, SPWeb web)
        {
            string prefix = web.ServerRelativeUrl.TrimEnd('/') + "/";
            return rootFolderUrl != null && rootFolderUrl.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                ? rootFolderUrl.Substring(prefix.Length) : rootFolderUrl?.TrimStart('/');
        }
    }
}
