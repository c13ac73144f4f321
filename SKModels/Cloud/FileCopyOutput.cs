namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>
    /// Result of copying a stream into a local file: its path, or the error met.
    /// </summary>
    public class FileCopyOutput
    {
        public string FullFilePath { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
