using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Copies site content types, with the site columns they link, from the run's source web to its destination web.</summary>
    public class SKContentTypeMigrator : SKMigratorBase, ISKContentTypeMigrator
    {
        public SKContentTypeMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>
        /// For each content type still in the source web, the site columns it links are copied first
        /// (created, or brought in line with the source). A content type the destination lacks is then
        /// created under the source's parent with those columns; one it already holds (same name) is
        /// skipped under the Skip rule, or else takes the source's group and description and gains the
        /// columns it did not link yet. One report row a content type.
        /// </summary>
        public Task StartMigrateContentTypes(List<SKContentTypeBase> contentTypes)
        {
            try
            {
                var config = OMigrationConfigPackage;
                string srcUrl = config.CurrentSourceWeb.SiteUrl, destUrl = config.CurrentDestinationWeb.SiteUrl;
                var srcWeb = SharePointServer.At(srcUrl).GetWeb(srcUrl);
                var destWeb = SharePointServer.At(destUrl).GetWeb(destUrl);
                foreach (var contentType in contentTypes ?? new List<SKContentTypeBase>())
                {
                    config.CancellationToken.ThrowIfCancellationRequested();
                    var row = MigrationHelper.CreateItemDetails(contentType.Name, "Content Type", SharePointSiteObject.ContentTypes, config, srcUrl, destUrl,
                        sourceObjectPath: contentType.Id?.Value, destinationObjectPath: contentType.Name);
                    config.NotifyItemTransferred(row);
                    try
                    {
                        var source = SKSchemaCopy.FindContentType(srcWeb, contentType)
                                     ?? throw new InvalidOperationException($"Content type '{contentType.Name}' does not exist in the source web.");
                        var existing = SKSchemaCopy.FindContentType(destWeb, contentType);
                        if (existing != null && config.Template?.SilentModeActionBehaviour?.SiteObjectExistsBehaviour == SiteObjectExistsBehaviour.Skip)
                        {
                            MigrationHelper.ItemSkipInitializer(contentType.Name, SharePointSiteObject.ContentTypes, config.CurrentDestinationWeb.SiteName, row);
                            continue;
                        }

                        List<SPField> sourceFields;
                        lock (srcWeb.Server.SyncRoot)
                            sourceFields = source.FieldLinks.Select(l => srcWeb.SiteFields.FirstOrDefault(f => f.Id == l.FieldId)
                                                                          ?? srcWeb.SiteFields.FirstOrDefault(f => string.Equals(f.InternalName, l.Name, StringComparison.OrdinalIgnoreCase)))
                                .Where(f => f != null).ToList();
                        var destFields = sourceFields.Select(f => SKSchemaCopy.CopyField(f, destWeb)).ToList();

                        lock (destWeb.Server.SyncRoot)
                        {
                            if (existing == null)
                            {
                                existing = destWeb.AddContentType(source.Name, source.Group, ParentId(source.Id), destFields.Select(f => f.InternalName).ToArray());
                                row.Action = MigrateAction.ADD;
                            }
                            else
                            {
                                existing.Group = source.Group;
                                foreach (var field in destFields.Where(f => existing.FieldLinks.All(l => l.FieldId != f.Id)))
                                    existing.FieldLinks.Add(new SPFieldLink { FieldId = field.Id, Name = field.InternalName, Required = field.Required });
                                row.Action = MigrateAction.UPDATE;
                            }
                            existing.Description = source.Description;
                            existing.Hidden = source.Hidden;
                        }
                        MigrationHelper.ItemSuccessInitializer(row);
                    }
                    catch (OperationCanceledException)
                    {
                        MigrationHelper.ItemAbortStatusInitializer(row);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        config.Logger?.LogException(ex, $"StartMigrateContentTypes: While copying the content type '{contentType.Name}', following exception occurred: ");
                        MigrationHelper.ItemErrorStatusInitializer(row, ex.GetExceptionMessage());
                    }
                    finally
                    {
                        config.NotifyItemTransferred(row, SaveMode.Append);
                    }
                }
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                NotifyRunFailed(OMigrationConfigPackage, "Copying content types", ex);
                throw;
            }
        }

        /// <summary>
        /// The parent of a content type id: an id made as parent + "00" + 32 hex digits drops that
        /// suffix; a built-in id ("0x0101") drops its last two digits; anything shorter is Item ("0x01").
        /// </summary>
        internal static string ParentId(string id)
        {
            if (string.IsNullOrEmpty(id) || id.Length <= 4)
                return "0x01";
            if (id.Length > 38 && id.Substring(id.Length - 34, 2) == "00")
                return id.Substring(0, id.Length - 34);
            return id.Substring(0, id.Length - 2);
        }
    }
}
