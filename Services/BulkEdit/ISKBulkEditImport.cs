using System;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services
{
    /// <summary>Sets list items' values from a sheet whose ID column names the items.</summary>
    public interface ISKBulkEditImport : IDisposable
    {
        Task StartBulkEditImport(string filePath, Resource list, string siteUrl, string viewId, SKBulkUpdateTemplate template, IExcelManager excelManager);
    }
}
