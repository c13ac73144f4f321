namespace Cyrenex.SPMigrator.WPF.App.Extensions
{
    using Microsoft.Win32;

    /// <summary>
    /// Use to write extension for common dialogs in file modules
    /// </summary>
    public static class FileDialogExtensions
    {
        #region METHODS

        /// <summary>
        /// Filter file dialog box for specific spreadsheet extensions
        /// </summary>
        /// <param name="dialog">Input Dialog box</param>
        /// <returns>Returns filtered dialog box</returns>
        public static OpenFileDialog FilterSpreadSheets(this OpenFileDialog dialog)
        {
            dialog.DefaultExt = ".xlsx";
            // One filter entry lists all four extensions, so the user cannot narrow the list to
            // one type.
            dialog.Filter = "Office Document Files|*.xls;*.xlsx;*.xlsm;*.csv;";
            dialog.Title = "Select File";
            dialog.Multiselect = false;
            // Returns the same dialog so calls can be chained before ShowDialog.
            return dialog;
        }

        #endregion METHODS
    }
}
