using System;
using System.Linq;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// What the site column and content type copies (and their pre-checks) share: finding a column or
    /// content type of a web by the explorer's row, and writing a source column into a destination web.
    /// </summary>
    internal static class SKSchemaCopy
    {
        /// <summary>The web's site column with the row's internal name (or, failing that, its id).</summary>
        public static SPField FindField(SPWeb web, SKField field)
        {
            lock (web.Server.SyncRoot)
                return web.SiteFields.FirstOrDefault(f => string.Equals(f.InternalName, field.InternalName, StringComparison.OrdinalIgnoreCase))
                       ?? web.SiteFields.FirstOrDefault(f => field.Id != Guid.Empty && f.Id == field.Id);
        }

        /// <summary>The web's content type with the row's name (or, failing that, its id).</summary>
        public static SPContentType FindContentType(SPWeb web, SKContentTypeBase contentType)
        {
            lock (web.Server.SyncRoot)
                return web.ContentTypes.FirstOrDefault(c => string.Equals(c.Name, contentType.Name, StringComparison.OrdinalIgnoreCase))
                       ?? web.ContentTypes.FirstOrDefault(c => contentType.Id?.Value != null && c.Id == contentType.Id.Value);
        }

        /// <summary>
        /// Creates the source column in the destination web, or brings the destination's column of the
        /// same internal name in line with it (title, group, description, required, hidden); returns it.
        /// </summary>
        public static SPField CopyField(SPField source, SPWeb destWeb)
        {
            lock (destWeb.Server.SyncRoot)
            {
                var existing = destWeb.SiteFields.FirstOrDefault(f => string.Equals(f.InternalName, source.InternalName, StringComparison.OrdinalIgnoreCase));
                if (existing == null)
                {
                    existing = destWeb.AddSiteField(source.InternalName, source.Title, source.TypeAsString, source.Group, source.Required, source.SchemaXml);
                }
                else
                {
                    existing.Title = source.Title;
                    existing.Group = source.Group;
                    existing.Required = source.Required;
                }
                existing.Description = source.Description;
                existing.Hidden = source.Hidden;
                return existing;
            }
        }
    }
}
