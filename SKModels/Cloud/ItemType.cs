namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>Whether a Google Drive item is a folder or a file.</summary>
    public enum ItemType
    {
        Folder,
        File
    }
}
