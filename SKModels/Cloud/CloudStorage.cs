namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>The cloud storage a cloud-to-SharePoint import reads from.</summary>
    public enum CloudStorage
    {
        Box,
        Dropbox,
        OneDrive,
        GoogleDrive
    }
}
