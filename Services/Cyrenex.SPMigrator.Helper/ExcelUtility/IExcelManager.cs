using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Helper.ExcelUtility
{
    /// <summary>Reading workbooks the user points at.</summary>
    public interface IExcelManager : IDisposable
    {
        /// <summary>The column names of the sheet: the texts of its first row.</summary>
        Task<List<string>> GetExcelColumnsAsync(string filePath, string sheetName);

        /// <summary>The names of the workbook's sheets, in order.</summary>
        Task<List<string>> GetExcelSheetsAsync(string filePath);

        /// <summary>
        /// The sheet as a table: the row at headerRowIndex (0 for the first) names the columns, every
        /// row below it is a row of text values (an empty cell gives an empty text).
        /// </summary>
        Task<System.Data.DataTable> GetExcelDataAsync(string filePath, string sheetName, int headerRowIndex);
    }
}
