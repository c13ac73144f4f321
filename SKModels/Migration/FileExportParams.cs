namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>Where a downloaded file is written.</summary>
    public class FileExportParams
    {
        public string FilePath { get; set; }
        public string ParentFolderPath { get; set; }
    }
}
