using System;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>
    /// Imports the local files a spreadsheet lists (one row a file: its path, optionally the folder
    /// below the library and the name it takes there) into a SharePoint library, with the row's other
    /// columns as the file's metadata (the template's FileSystemColumnMappings).
    /// </summary>
    public interface ISKImportFilesByPath : IDisposable
    {
        /// <summary>
        /// Reads sheetName of excelFilePath and imports each row's file into the library target at
        /// siteUrl. targetPathColumn empty: files go to the library's root (or the target folder);
        /// fileNameColumn empty: each file keeps its own name.
        /// </summary>
        Task StartImportFilesByPathToSp(string excelFilePath, string sheetName, Resource target, string siteUrl,
            string sourcePathColumn, string targetPathColumn, string fileNameColumn,
            ContentMigrationTemplateMessage template, ImportCopyOptionsMessage importOptions, IExcelManager excelManager);

        /// <summary>The same import for a scheduled job, which keeps the library by its id.</summary>
        Task StartImportFsToSp(string excelFilePath, string sheetName, string targetResourceId, string siteUrl,
            string sourcePathColumn, string targetPathColumn, string fileNameColumn,
            ContentMigrationTemplateMessage template, ImportCopyOptionsMessage importOptions, IExcelManager excelManager);
    }
}
