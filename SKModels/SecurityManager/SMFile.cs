namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>The file of a document item: who created it.</summary>
    public class SMFile
    {
        public SMUser Author { get; set; }
    }
}
