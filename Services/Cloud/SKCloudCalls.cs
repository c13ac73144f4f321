using System;
using System.IO;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;

namespace Cyrenex.SPMigrator.Services.Cloud
{
    /// <summary>Uploads content fetched from a cloud or repository source into SharePoint libraries.</summary>
    public class SKCloudCalls : IDisposable
    {
        private readonly Connection _connection;
        private readonly MigrationConfigPackage _migrationConfig;

        public SKCloudCalls(Connection connection, MigrationConfigPackage migrationConfig)
        {
            _connection = connection;
            _migrationConfig = migrationConfig;
        }

        /// <summary>
        /// Saves the content at destFilePath (site-relative or server-relative) of the site, in the
        /// library holding that path. Returns an empty string, or the error that stopped the upload.
        /// fileProperties is not used: metadata is written after the upload.
        /// </summary>
        public string UploadFile(string siteUrl, string destFilePath, Stream content, object fileProperties, string versionComment)
        {
            try
            {
                var web = SharePointRequest.Web(_connection, siteUrl);
                var list = web.GetListForUrl(destFilePath) ?? throw new InvalidOperationException($"No library holds '{destFilePath}' at {web.Url}.");
                byte[] bytes;
                using (var buffer = new MemoryStream())
                {
                    if (content != null)
                    {
                        if (content.CanSeek)
                            content.Position = 0;
                        content.CopyTo(buffer);
                    }
                    bytes = buffer.ToArray();
                }
                list.SaveFile(destFilePath, bytes, versionComment);
                return string.Empty;
            }
            catch (Exception ex)
            {
                _migrationConfig?.Logger?.LogException(ex, $"UploadFile: While uploading '{destFilePath}' to {siteUrl}, following exception occurred: ");
                return $"Unable to upload the file {destFilePath}. {ex.Message}";
            }
            finally
            {
                content?.Dispose();
            }
        }

        public void Dispose()
        {
        }
    }
}
