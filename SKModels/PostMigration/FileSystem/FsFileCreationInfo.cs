namespace Cyrenex.SPMigrator.SKModels.PostMigration.FileSystem
{
    /// <summary>
    /// Where and under which name a file is created in the destination, and which limits it met.
    /// </summary>
    public class FsFileCreationInfo
    {
        public string FileExtension { get; set; }
        public string RandomFileName { get; set; }
        public string DestFileUrlFromLibrary { get; set; }
        public string DestFileFullUrl { get; set; }
        public string AbsoluteDestFileUrl { get; set; }
        public string DestFilePathToMigrate { get; set; }
        public bool CanMigrateFile { get; set; }
        public bool IsFileNameExceeded { get; set; }
        public bool IsFileRenamed { get; set; }
        public bool IsFileUrlLimited { get; set; }
        public bool IsInitialUrlLimitExceeded { get; set; }
        public bool IsFinalProcessedUrlLimitExceed { get; set; }
    }
}
