namespace Cyrenex.SPMigrator.SKModels.Mapping
{
    /// <summary>A file property the user keeps as a source column of the file system mappings.</summary>
    public class FileSystemColumn
    {
        public string ColumnName { get; set; }
    }
}
