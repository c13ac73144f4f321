using System;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Turns values read from spreadsheets into SharePoint values.</summary>
    public interface ISKExcelToSPImporter : IDisposable
    {
        /// <summary>The login names of the users (or groups) a value names, comma separated, in order.</summary>
        Task<string> GetUserOrGroupLoginNames(string names, bool isGroup = false);

        /// <summary>
        /// Imports the rows of options.Sheet of the workbook at filePath (after the first LowerLimit
        /// rows) as items of the list targetList, each list column taking the sheet column mapped onto
        /// it; the list's items are deleted first when the options ask it, and the files the attachment
        /// column names are attached. listUrl is the list's URL (site URL and list URL joined).
        /// </summary>
        Task ImportFromExcelSheetToSp(string filePath, Cyrenex.SPMigrator.SKModels.MessageType.ImportExcelOptionsMessage options,
            Cyrenex.SPMigrator.SKModels.Resource targetList, string listUrl, Cyrenex.SPMigrator.Helper.ExcelUtility.IExcelManager excelManager);
    }
}
