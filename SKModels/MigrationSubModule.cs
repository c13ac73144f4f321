namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// The part of a module a run carries out, where one screen does two jobs: the metadata
    /// spreadsheet screen imports a sheet's values into SharePoint or exports the metadata to a sheet.
    /// </summary>
    public enum MigrationSubModule
    {
        None,
        ImportExcelMetadataToSP,
        ExportMetadataToExcel
    }
}
