using System;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.BulkEdit
{
    /// <summary>What the bulk edit services share: the list the screen shows and the template's columns.</summary>
    public abstract class SKBulkEditBase : SharePointServiceBase
    {
        protected SKBulkEditBase(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>The list (by id, else by URL) on the site the screen browses, as the run's source connection reaches it.</summary>
        protected SKListOrLibrary FindList(Resource list, string siteUrl)
        {
            var web = Web(MigrationConfig?.SourceConnection, string.IsNullOrEmpty(list?.SiteUrl) ? siteUrl : list.SiteUrl);
            var found = (Guid.TryParse(list?.ID, out var id) ? web.GetListById(id) : null)
                        ?? web.GetListForUrl(list?.Url ?? string.Empty)
                        ?? throw new InvalidOperationException($"The list '{list?.Name}' does not exist at {siteUrl}.");
            return SharePointRequest.ToModel(found);
        }

        /// <summary>The template's columns (once each, by internal name; a later content type's entry wins).</summary>
        protected static List<BulkMedataColumnMappings> Columns(SKBulkUpdateTemplate template)
        {
            return (template?.ContentTypeAndItsFields ?? new List<SKContentTypeAndItsFields>())
                .SelectMany(c => c.BulkMedataColumnMappings ?? new List<BulkMedataColumnMappings>())
                .Where(f => !string.IsNullOrEmpty(f.InternalName))
                .GroupBy(f => f.InternalName, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.Last())
                .ToList();
        }

        /// <summary>A column's value as the item field to write; managed keywords go as their labels, ';' separated.</summary>
        protected static SKListItemFieldInfo FieldValue(BulkMedataColumnMappings column, string value)
        {
            if (column.EnterPriseKeywords != null && column.EnterPriseKeywords.Count > 0)
                value = string.Join(";", column.EnterPriseKeywords.Select(k => k.Value));
            return new SKListItemFieldInfo(column.InternalName, column.Type, column.Type, value);
        }
    }
}
