namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// How a term store import from Excel runs: the workbook to read and what to do on errors,
    /// warnings and terms that already exist.
    /// </summary>
    public class TaxonomyImportOptions
    {
        public string ExcelFilePath { get; set; }
        public SilentModeActionBehaviour SilentModeActionBehaviour { get; set; }
    }
}
