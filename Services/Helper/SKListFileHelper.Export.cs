using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using SharePointHost;

namespace Cyrenex.SPMigrator.Services.Helper
{
    public partial class SKListFileHelper
    {
        public Task<SKDocumentInfo> GetFileDocumentInfo(SKFileInfo fileInfo, string siteUrl, FileExportParams exportParams, bool overwrite)
        {
            try
            {
                var web = Web(MigrationConfig?.SourceConnection, siteUrl);
                byte[] content = ReadContent(web, fileInfo);
                if (!string.IsNullOrEmpty(exportParams.ParentFolderPath) && !Directory.Exists(exportParams.ParentFolderPath))
                    Directory.CreateDirectory(exportParams.ParentFolderPath);
                if (File.Exists(exportParams.FilePath) && !overwrite)
                    throw new IOException($"The file '{exportParams.FilePath}' already exists.");
                File.WriteAllBytes(exportParams.FilePath, content);
                return Task.FromResult(new SKDocumentInfo { FileSize = content.LongLength });
            }
            catch (Exception ex)
            {
                Logger?.LogException(ex, "GetFileDocumentInfo");
                return Task.FromResult(new SKDocumentInfo { IsException = true, Message = ex.GetExceptionMessage() });
            }
        }

        /// <summary>The bytes of the version asked for, or of an attachment (listUrl/Attachments/itemId/name).</summary>
        private static byte[] ReadContent(SPWeb web, SKFileInfo fileInfo)
        {
            string url = SPWeb.Combine(web.ServerRelativeUrl, fileInfo.RelativeUrl);
            var list = web.GetListForUrl(url) ?? throw new FileNotFoundException($"No list holds '{url}'.");
            var attachment = Regex.Match(url.Substring(list.RootFolderUrl.Length), "^/Attachments/(\\d+)/(.+)$", RegexOptions.IgnoreCase);
            lock (web.Server.SyncRoot)
            {
                if (attachment.Success)
                {
                    var owner = list.GetItemById(int.Parse(attachment.Groups[1].Value));
                    if (owner == null || !owner.Attachments.TryGetValue(attachment.Groups[2].Value, out var bytes))
                        throw new FileNotFoundException($"The attachment '{url}' does not exist.");
                    return bytes;
                }
                var item = list.GetItemByUrl(url);
                if (item?.File == null)
                    throw new FileNotFoundException($"The file '{url}' does not exist.");
                if (int.TryParse(fileInfo.VersionNumber, out int versionId) && versionId > 0 && versionId != item.UIVersion)
                {
                    var version = item.Versions.FirstOrDefault(v => v.Id == versionId) ?? throw new FileNotFoundException($"Version {versionId} of '{url}' does not exist.");
                    return version.Content ?? new byte[0];
                }
                return item.File.Content ?? new byte[0];
            }
        }
    }
}
