/*
 * Holds the file-upload part of the partial SCContentMigrator class, which shares SKMigratorBase
 * and ISCContentMigrator with the class's other parts. UploadFile takes a native ID, destination
 * folder, file description and raw bytes, and returns the uploaded file's metadata.
 */
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.Services.Migration;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.MessageType;
using SKMigrationConstant = Cyrenex.SPMigrator.SKModels.SharePoint.SKMigrationConstant;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Services.Factory;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    public partial class SCContentMigrator : SKMigratorBase, ISCContentMigrator
    {
        /// <summary>
        /// As written, none of the four arguments are read; the task completes with a newly
        /// constructed FileMetadata.
        /// </summary>
        private async Task<SKModels.SharePoint.FileMetadata> UploadFile(string naviteId, string destFolderUrl, SCFile file, byte[] fileBytes)
        {
            return new SKModels.SharePoint.FileMetadata();
        }
    }
}
