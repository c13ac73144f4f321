namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>
    /// The type of a Box item, named as Box sends it ("file", "folder", "web_link"); File and Folder
    /// are the same values under the names other screens use.
    /// </summary>
    public enum BoxModelItemType
    {
        file,
        folder,
        web_link,
        File = file,
        Folder = folder
    }
}
