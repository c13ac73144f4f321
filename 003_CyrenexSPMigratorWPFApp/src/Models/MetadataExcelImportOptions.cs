/*
 * Gathers the choices for importing metadata from an Excel file: file path, sheet, target, column
 * selections and copy options. All values are plain strings with no checks.
 */
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.WPF.App.Models
{
    public class MetadataExcelImportOptions
    {
        public string SelectedFilePath { get; set; }
        public string SelectedSheetName { get; set; }
        public string TargetResourceId { get; set; }
        public string TargetItemsUrl { get; set; }
        public string SelectedSourceColumn { get; set; }
        public string SelectedTargetCoumn { get; set; }
        public string SelectedColNameForFileNames { get; set; }
        public ImportCopyOptionsMessage ImportCopyOptions { get; set; }
    }
}
