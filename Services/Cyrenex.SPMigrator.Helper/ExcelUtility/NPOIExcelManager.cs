/*
 * Reads .xls and .xlsx workbooks through NPOI for the spreadsheet import, giving sheet names,
 * column names and text tables in the shape IExcelManager describes. Each call opens the file on a
 * worker thread through Open, resolves the sheet with GetSheet and disposes the workbook when
 * done. RowTexts turns a row into texts by column position through the shared DataFormatter and a
 * formula evaluator, so numbers, dates and formulas read as Excel displays them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NPOI.SS.UserModel;

namespace Cyrenex.SPMigrator.Helper.ExcelUtility
{
    /// <summary>
    /// Reads workbooks of either format (.xls and .xlsx) with NPOI: the spreadsheet import reads the
    /// sheets and columns of whatever workbook the user picks. A cell's text is what Excel shows
    /// (formatted numbers and dates, formula results).
    /// </summary>
    public class NPOIExcelManager : IExcelManager
    {
        /// <summary>
        /// Shared by every call's RowTexts to turn a cell into its displayed text.
        /// </summary>
        private readonly DataFormatter _formatter = new DataFormatter();

        public Task<List<string>> GetExcelSheetsAsync(string filePath)
        {
            return Task.Run(() =>
            {
                using (var workbook = Open(filePath))
                    return Enumerable.Range(0, workbook.NumberOfSheets).Select(i => workbook.GetSheetName(i)).ToList();
            });
        }

        public Task<List<string>> GetExcelColumnsAsync(string filePath, string sheetName)
        {
            return Task.Run(() =>
            {
                using (var workbook = Open(filePath))
                {
                    var sheet = GetSheet(workbook, sheetName);
                    var header = sheet.GetRow(sheet.FirstRowNum);
                    // Blank names are dropped, so Name, (empty), Mail gives two names, while
                    // GetExcelDataAsync names the empty one Column2.
                    return header == null ? new List<string>() : RowTexts(header, workbook).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
                }
            });
        }

        public Task<DataTable> GetExcelDataAsync(string filePath, string sheetName, int headerRowIndex)
        {
            return Task.Run(() =>
            {
                using (var workbook = Open(filePath))
                {
                    var sheet = GetSheet(workbook, sheetName);
                    var table = new DataTable(sheet.SheetName);
                    // headerRowIndex counts sheet rows from the first stored row, missing rows
                    // included, and a negative value counts as 0: a first row of 2 and an index of
                    // 1 give row 3.
                    int headerRowNum = sheet.FirstRowNum + Math.Max(0, headerRowIndex);
                    var header = sheet.GetRow(headerRowNum);
                    // No row at that number gives a table without columns or rows.
                    if (header == null)
                        return table;
                    var names = RowTexts(header, workbook);
                    for (int i = 0; i < names.Count; i++)
                        table.Columns.Add(string.IsNullOrEmpty(names[i]) || table.Columns.Contains(names[i]) ? $"Column{i + 1}" : names[i], typeof(string));
                    // LastRowNum is the last row's own number, so the loop includes it; missing
                    // rows and rows whose texts are all empty are skipped.
                    for (int r = headerRowNum + 1; r <= sheet.LastRowNum; r++)
                    {
                        var sheetRow = sheet.GetRow(r);
                        if (sheetRow == null)
                            continue;
                        var texts = RowTexts(sheetRow, workbook);
                        if (texts.All(string.IsNullOrEmpty))
                            continue;
                        var row = table.NewRow();
                        for (int i = 0; i < table.Columns.Count; i++)
                            row[i] = i < texts.Count ? texts[i] : string.Empty;
                        table.Rows.Add(row);
                    }
                    return table;
                }
            });
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// WorkbookFactory picks the format from the stream's content; the stream is closed once
        /// Create returns, and the callers go on reading the returned workbook.
        /// </summary>
        private static IWorkbook Open(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return WorkbookFactory.Create(stream);
        }

        private static ISheet GetSheet(IWorkbook workbook, string sheetName)
        {
            // An empty sheetName picks the first sheet; a name that matches no sheet throws,
            // faulting the returned task.
            return (string.IsNullOrEmpty(sheetName) ? workbook.GetSheetAt(0) : workbook.GetSheet(sheetName))
                   ?? throw new InvalidOperationException($"The workbook has no sheet '{sheetName}'.");
        }

        /// <summary>The row's cell texts by column position from the first column (a missing cell gives an empty text).</summary>
        private List<string> RowTexts(IRow row, IWorkbook workbook)
        {
            // The evaluator lets the formatter show a formula's computed result rather than the
            // formula itself.
            var evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
            var texts = new List<string>();
            // LastCellNum is one past the last cell's index and negative for a row without cells,
            // hence the Max; cells at columns 0 and 2 give LastCellNum 3 and three texts, the
            // middle one empty.
            for (int c = 0; c < Math.Max(0, (int)row.LastCellNum); c++)
            {
                var cell = row.GetCell(c);
                texts.Add(cell == null ? string.Empty : _formatter.FormatCellValue(cell, evaluator)?.Trim() ?? string.Empty);
            }
            return texts;
        }
    }
}
