using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>Downloading a source file to the file system.</summary>
    public partial interface ISKListFileHelper
    {
        /// <summary>
        /// Writes the file (the version fileInfo.VersionNumber names, or the current one) or list
        /// attachment at fileInfo.RelativeUrl in the site to exportParams.FilePath; with
        /// overwrite an existing local file is replaced. Failures come back as IsException with
        /// their message.
        /// </summary>
        Task<SKDocumentInfo> GetFileDocumentInfo(SKFileInfo fileInfo, string siteUrl, FileExportParams exportParams, bool overwrite);
    }
}
