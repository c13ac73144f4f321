using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Resource;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.Services.Migration;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.Contracts.Template;
using Cyrenex.SPMigrator.Services.Migration.Item;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SPFSObjectType;
using SKMigrationConstant = Cyrenex.SPMigrator.SKModels.SharePoint.SKMigrationConstant;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.Sharepoint;
using Cyrenex.SPMigrator.SKModels.Enum;
using Cyrenex.SPMigrator.SKModels.Factories;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Contracts.Permission;

namespace Cyrenex.SPMigrator.Connectors.Migration
{
    public partial class SCContentMigrator : SKMigratorBase, ISCContentMigrator
    {
        /// <summary>
        /// Uploads one source file's bytes into the destination folder and returns the metadata of
        /// the stored file. As shown, it always returns an empty metadata object and never uses its
        /// arguments.
        /// </summary>
        private async Task<SKModels.SharePoint.FileMetadata> UploadFile(string naviteId, string destFolderUrl, SCFile file, byte[] fileBytes)
        {
            return new SKModels.SharePoint.FileMetadata();
        }
    }
}
