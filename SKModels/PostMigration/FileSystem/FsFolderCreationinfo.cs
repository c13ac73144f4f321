namespace Cyrenex.SPMigrator.SKModels.PostMigration.FileSystem
{
    /// <summary>
    /// Where and under which name a folder is created in the destination.
    /// </summary>
    public class FsFolderCreationinfo
    {
        public string FolderName { get; set; }
        public string FolderFullUrl { get; set; }
        public string AbsoluteFolderFullUrl { get; set; }
        public string FolderPathToMigrate { get; set; }
        public bool CanMigrate { get; set; }
        public bool IsFolderUrlLimited { get; set; }
    }
}
