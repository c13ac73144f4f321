using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Cyrenex.SPMigrator.Helper.ExcelUtility
{
    /// <summary>Reads .xlsx workbooks with the Open XML SDK.</summary>
    public class ExcelManager : IExcelManager
    {
        public Task<List<string>> GetExcelColumnsAsync(string filePath, string sheetName)
        {
            return Task.Run(() =>
            {
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var document = SpreadsheetDocument.Open(stream, false))
                {
                    var workbookPart = document.WorkbookPart;
                    var sheet = workbookPart.Workbook.Descendants<Sheet>()
                                    .FirstOrDefault(s => string.IsNullOrEmpty(sheetName) || string.Equals(s.Name?.Value, sheetName, StringComparison.OrdinalIgnoreCase))
                                ?? throw new InvalidOperationException($"The workbook has no sheet '{sheetName}'.");
                    var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    var firstRow = worksheetPart.Worksheet.Descendants<Row>().FirstOrDefault();
                    var shared = workbookPart.SharedStringTablePart?.SharedStringTable;
                    return firstRow == null ? new List<string>() : firstRow.Elements<Cell>().Select(c => CellText(c, shared)).ToList();
                }
            });
        }

        /// <summary>The text of a cell: an inline string, a shared string or the plain value.</summary>
        public static string CellText(Cell cell, SharedStringTable shared)
        {
            if (cell.DataType?.Value == CellValues.InlineString)
                return cell.InlineString?.InnerText ?? string.Empty;
            string value = cell.CellValue?.Text ?? string.Empty;
            if (cell.DataType?.Value == CellValues.SharedString && shared != null && int.TryParse(value, out int index))
                return shared.ElementAt(index).InnerText;
            return value;
        }

        public void Dispose()
        {
        }
    }
}
