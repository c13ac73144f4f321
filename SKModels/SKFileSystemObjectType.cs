namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>Whether a file system or cloud entry is a folder or a file; folders sort first.</summary>
    public enum SKFileSystemObjectType
    {
        Folder,
        File
    }
}
