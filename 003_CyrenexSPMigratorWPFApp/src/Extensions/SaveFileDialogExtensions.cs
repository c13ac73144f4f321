using Microsoft.Win32;

// The callers name this namespace (with the helpers of Services); the class lives in the program
// because the dialog it fills is a WPF type that Services does not reference.
namespace Cyrenex.SPMigrator.Helper.Extensions
{
    /// <summary>Presets of the save dialogs the screens open to write a report or an export.</summary>
    public static class SaveFileDialogExtensions
    {
        /// <summary>Saves an Excel workbook (.xlsx); returns the same dialog so calls chain before ShowDialog.</summary>
        public static SaveFileDialog FilterExcel(this SaveFileDialog dialog)
        {
            dialog.DefaultExt = ".xlsx";
            dialog.Filter = "Excel Workbook|*.xlsx";
            dialog.AddExtension = true;
            dialog.OverwritePrompt = true;
            return dialog;
        }
    }
}
