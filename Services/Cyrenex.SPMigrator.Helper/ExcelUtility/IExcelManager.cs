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
    }
}
