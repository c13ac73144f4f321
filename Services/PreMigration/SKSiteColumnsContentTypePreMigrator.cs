using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.PreMigration
{
    /// <summary>Checks, before a site column or content type copy, what would happen to each selected one; nothing is written.</summary>
    public class SKSiteColumnsContentTypePreMigrator : SKMigratorBase, ISKSiteColumnsContentTypePreMigrator
    {
        public SKSiteColumnsContentTypePreMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// One row a column: failed when the source web no longer holds it; a warning when the
        /// destination already holds a column of that internal name (skipped or updated by the copy),
        /// or one of another type (the copy keeps the destination's type); ready otherwise.
        /// </summary>
        public Task StartPreMigrationForSiteColumns(List<SKField> fields)
        {
            Check(fields, f => f.DisplayName ?? f.InternalName, "Site Column", SharePointSiteObject.SiteColums, (srcWeb, destWeb, field) =>
            {
                var source = SKSchemaCopy.FindField(srcWeb, field);
                if (source == null)
                    return Tuple.Create(ItemMigrationStatus.Failed, $"Site column '{field.InternalName}' does not exist in the source web.");
                var existing = SKSchemaCopy.FindField(destWeb, field);
                if (existing == null)
                    return Tuple.Create(ItemMigrationStatus.Success, (string)null);
                if (!string.Equals(existing.TypeAsString, source.TypeAsString, StringComparison.OrdinalIgnoreCase))
                    return Tuple.Create(ItemMigrationStatus.Warning, $"'{field.InternalName}' exists in the destination web as a {existing.TypeAsString} column; the source's is {source.TypeAsString}.");
                return Tuple.Create(ItemMigrationStatus.Warning, $"'{field.InternalName}' already exists in the destination web.");
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// One row a content type: failed when the source web no longer holds it; a warning when the
        /// destination already holds one of that name, or when site columns it links are missing from
        /// the destination (the copy creates them); ready otherwise.
        /// </summary>
        public Task StartPreMigrationForContentTypes(List<SKContentTypeBase> contentTypes)
        {
            Check(contentTypes, c => c.Name, "Content Type", SharePointSiteObject.ContentTypes, (srcWeb, destWeb, contentType) =>
            {
                var source = SKSchemaCopy.FindContentType(srcWeb, contentType);
                if (source == null)
                    return Tuple.Create(ItemMigrationStatus.Failed, $"Content type '{contentType.Name}' does not exist in the source web.");
                if (SKSchemaCopy.FindContentType(destWeb, contentType) != null)
                    return Tuple.Create(ItemMigrationStatus.Warning, $"'{contentType.Name}' already exists in the destination web.");
                List<string> missing;
                lock (destWeb.Server.SyncRoot)
                    missing = source.FieldLinks.Select(l => l.Name)
                        .Where(n => destWeb.SiteFields.All(f => !string.Equals(f.InternalName, n, StringComparison.OrdinalIgnoreCase))).ToList();
                return missing.Count > 0
                    ? Tuple.Create(ItemMigrationStatus.Warning, $"These site columns will be created in the destination web: {string.Join(", ", missing)}")
                    : Tuple.Create(ItemMigrationStatus.Success, (string)null);
            });
            return Task.CompletedTask;
        }

        private void Check<T>(List<T> rows, Func<T, string> name, string type, SharePointSiteObject siteObject, Func<SPWeb, SPWeb, T, Tuple<ItemMigrationStatus, string>> check)
        {
            var config = OMigrationConfigPackage;
            string srcUrl = config.CurrentSourceWeb.SiteUrl, destUrl = config.CurrentDestinationWeb.SiteUrl;
            var srcWeb = SharePointServer.At(srcUrl).GetWeb(srcUrl);
            var destWeb = SharePointServer.At(destUrl).GetWeb(destUrl);
            foreach (var entry in rows ?? new List<T>())
            {
                config.CancellationToken.ThrowIfCancellationRequested();
                var row = MigrationHelper.CreateItemDetails(name(entry), type, siteObject, config, srcUrl, destUrl);
                try
                {
                    var result = check(srcWeb, destWeb, entry);
                    if (result.Item1 == ItemMigrationStatus.Failed)
                        MigrationHelper.ItemErrorStatusInitializer(row, result.Item2);
                    else if (result.Item1 == ItemMigrationStatus.Warning)
                        MigrationHelper.ItemWarningInitializer(row, result.Item2);
                    else
                        MigrationHelper.ItemSuccessInitializer(row);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    config.Logger?.LogException(ex, $"PreMigration: While checking '{name(entry)}', following exception occurred: ");
                    MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                }
                config.NotifyItemTransferred(row);
            }
        }
    }
}
