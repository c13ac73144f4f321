using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SharePoint.Client
{
    /// <summary>
    /// Client object model calls to one SharePoint site: list columns, moderation, item stamps and
    /// large file uploads. Requests go to the server at the site URL.
    /// </summary>
    public class SKClient : IDisposable
    {
        /// <summary>Size of each slice of a large upload.</summary>
        public const int UploadChunkSize = 10 * 1024 * 1024;

        private readonly Connection _connection;
        private readonly string _siteUrl;
        private readonly MigrationConfigPackage _migrationConfig;

        public SKClient(Connection connection, string siteUrl, MigrationConfigPackage migrationConfig)
        {
            _connection = connection;
            _siteUrl = siteUrl;
            _migrationConfig = migrationConfig;
        }

        private SPWeb Web => SharePointRequest.Web(_connection, _siteUrl);

        /// <summary>The site collection (its server's root) and the web at the site URL, as resources (id, name, address).</summary>
        public Tuple<Resource, Resource> GetSiteAndWeb()
        {
            var web = Web;
            var site = new Resource(SharePointSiteObject.SiteCollection) { Name = web.Server.BaseUrl, Url = web.Server.BaseUrl, SiteUrl = web.Server.BaseUrl };
            return Tuple.Create(site, new Resource(SharePointSiteObject.Web) { ID = web.Id.ToString(), Name = web.Title, Url = web.Url, SiteUrl = web.Url });
        }

        /// <summary>Adds the column to the list and returns it as created; a name already used in the list is refused.</summary>
        public SKField AddListColumn(SKListOrLibrary list, SKField field, List<SKFieldType> fieldTypes)
        {
            var spList = SharePointRequest.List(Web, list);
            string internalName = !string.IsNullOrEmpty(field.InternalName) ? field.InternalName : new string((field.DisplayName ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
            lock (spList.Web.Server.SyncRoot)
            {
                if (spList.Fields.Any(f => f.InternalName.Equals(internalName, StringComparison.OrdinalIgnoreCase)))
                    throw new InvalidOperationException($"A duplicate field name \"{internalName}\" was found.");
                var created = spList.AddField(internalName, field.DisplayName ?? internalName, field.FieldTypeAsString ?? "Text");
                return new SKField { Id = created.Id, InternalName = created.InternalName, DisplayName = created.Title, FieldTypeAsString = created.TypeAsString };
            }
        }

        public void ToggleModeration(SKListOrLibrary list, bool enableModeration)
        {
            var spList = SharePointRequest.List(Web, list);
            lock (spList.Web.Server.SyncRoot)
                spList.EnableModeration = enableModeration;
        }

        /// <summary>Writes author, editor and time stamps on the item at fileUrl without a new version; returns its id.</summary>
        public int UpdateEditorInfoStatusO365(List<SKListItemFieldInfo> authorInfo, string fileUrl)
        {
            var item = SharePointRequest.ItemAt(Web, fileUrl) ?? throw new FileNotFoundException($"File Not Found: {fileUrl}");
            item.SetValues(SharePointRequest.ServerValues(item.List, authorInfo));
            return item.Id;
        }

        /// <summary>Writes moderation status and comments, then the author stamps, on the item at fileUrl; returns its id.</summary>
        public int UpdateModerationAndAuthorTimeStampsForO365(List<SKListItemFieldInfo> authorInfo, List<SKListItemFieldInfo> moderationInfo, string fileUrl)
        {
            var item = SharePointRequest.ItemAt(Web, fileUrl) ?? throw new FileNotFoundException($"File Not Found: {fileUrl}");
            item.SetValues(SharePointRequest.ServerValues(item.List, moderationInfo));
            item.SetValues(SharePointRequest.ServerValues(item.List, authorInfo));
            return item.Id;
        }

        /// <summary>
        /// Uploads a local file in slices into the list (listId) at destFilePath. Returns the
        /// server-relative URL of the stored file and an empty message, or the requested path and
        /// the error. An existing file gets a new version (or its draft replaced when checked out),
        /// whatever overwrite says, as the list's versioning settings decide.
        /// </summary>
        public Tuple<string, string> UploadLargeFileFromFSToO365(string localFilePath, double fileSize, string destFilePath, Guid listId, bool overwrite)
        {
            try
            {
                var web = Web;
                var list = web.Server.Webs.SelectMany(w => w.Lists).FirstOrDefault(l => l.Id == listId) ?? web.GetListForUrl(destFilePath)
                           ?? throw new InvalidOperationException($"List '{listId}' does not exist.");
                string path = list.ResolveUrl(destFilePath);
                var content = new MemoryStream();
                using (var file = File.OpenRead(localFilePath))
                {
                    var buffer = new byte[UploadChunkSize];
                    int read;
                    while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        _migrationConfig?.CancellationToken.ThrowIfCancellationRequested();
                        content.Write(buffer, 0, read);
                    }
                }
                var item = list.SaveFile(path, content.ToArray(), null);
                return Tuple.Create(item.ServerRelativeUrl, string.Empty);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                return Tuple.Create(destFilePath, ex.Message);
            }
        }

        public void Dispose()
        {
        }
    }
}
