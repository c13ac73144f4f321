/*
 * Holds the choices of an Excel term store import and checks them before handing them back. Browse
 * fills ExcelFilePath from a file picker, or a binding can set it directly. Import tests the path
 * with IsValidWorkbook. On failure it shows the file error; otherwise it passes a
 * TaxonomyImportOptionsMessage, addressed to the parent by its id, to Proceed.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Term store import from Excel: the workbook to read and how the import behaves on terms that
    /// already exist, warnings and errors. Import answers Ok with a TaxonomyImportOptionsMessage once
    /// an existing .xlsx/.xls workbook is chosen.
    /// </summary>
    public class MetadataImportViewModel : DialogBase
    {
        private string excelFilePath;
        private Visibility fileErrorVisibility = Visibility.Collapsed;
        /// <summary>
        /// Starts with a fresh behaviour instance so Import has one to pass even if the user
        /// changes nothing.
        /// </summary>
        private SilentModeActionBehaviour silentModeActionBehaviour = new SilentModeActionBehaviour();

        public MetadataImportViewModel(IEventAggregator eventAggregator, MigrationConfigPackage migrationConfig, Guid parentViewModelId)
            : base(eventAggregator, migrationConfig, parentViewModelId)
        {
            PopupTitle = "Import managed metadata";
        }

        public string ExcelFilePath { get => excelFilePath; set { excelFilePath = value; NotifyOfPropertyChange(() => ExcelFilePath); } }
        public Visibility FileErrorVisibility { get => fileErrorVisibility; set { fileErrorVisibility = value; NotifyOfPropertyChange(() => FileErrorVisibility); } }
        public SilentModeActionBehaviour SilentModeActionBehaviour { get => silentModeActionBehaviour; set { silentModeActionBehaviour = value; NotifyOfPropertyChange(() => SilentModeActionBehaviour); } }

        public void Browse()
        {
            // The filter offers the same two extensions that IsValidWorkbook accepts.
            var dialog = new OpenFileDialog { Filter = "Excel workbooks (*.xlsx;*.xls)|*.xlsx;*.xls", Multiselect = false };
            // ShowDialog returns a nullable bool, so a cancelled picker leaves the earlier path as
            // it was.
            if (dialog.ShowDialog() == true)
                ExcelFilePath = dialog.FileName;
        }

        /// <summary>True for an existing workbook file (.xlsx or .xls).</summary>
        public static bool IsValidWorkbook(string path)
        {
            // Null, blank or missing paths fail before the extension is checked; for example, a
            // path to a deleted file returns false.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return false;
            var extension = Path.GetExtension(path);
            // The extension test ignores case, so "Terms.XLSX" passes, while "terms.csv" or a name
            // with no extension fails.
            return string.Equals(extension, ".xlsx", StringComparison.OrdinalIgnoreCase) || string.Equals(extension, ".xls", StringComparison.OrdinalIgnoreCase);
        }

        public void Import()
        {
            if (!IsValidWorkbook(ExcelFilePath))
            {
                FileErrorVisibility = Visibility.Visible;
                return;
            }
            // Clears any error left from an earlier failed attempt before proceeding.
            FileErrorVisibility = Visibility.Collapsed;
            Proceed(new TaxonomyImportOptionsMessage
            {
                ViewModelId = ParentViewModelId,
                Options = new TaxonomyImportOptions { ExcelFilePath = ExcelFilePath, SilentModeActionBehaviour = SilentModeActionBehaviour }
            });
        }
    }
}
