using Cyrenex.SPMigrator.Services.Cloud.Box;
using Cyrenex.SPMigrator.Services.Cloud.DropBox;
using Cyrenex.SPMigrator.Services.Cloud.GoogleDrive;
using Cyrenex.SPMigrator.Services.Cloud.OneDrive;
using Cyrenex.SPMigrator.SKModels.Cloud;

namespace Cyrenex.SPMigrator.Services.Cloud
{
    /// <summary>The signed-in cloud service (one of them) a cloud import downloads through, with its token.</summary>
    public class CloudStorageServices
    {
        public IBoxService BoxService { get; set; }
        public IDropboxService DropBoxService { get; set; }
        public IOneDriveService OneDriveService { get; set; }
        public IGoogleDriveService GoogleDriveService { get; set; }
        public CloudToken CloudToken { get; set; }
    }
}
