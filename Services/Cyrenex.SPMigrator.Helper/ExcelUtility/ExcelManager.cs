/*
 * Reads .xlsx workbooks for the import screens: the sheet names, a sheet's column names and a
 * sheet's rows as a table of texts. Each call opens the file on a worker thread, read-only but
 * shared for writing so a workbook still open in Excel can be read, and closes it before its task
 * ends. The sheet lookup, RowTexts with ColumnIndex, and CellText together put each cell's text at
 * its column position whether or not the file stores skipped cells. No state is kept between
 * calls.
 */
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
                    // An empty sheetName picks the first sheet; otherwise names match
                    // case-insensitively, and no match throws, which faults the returned task.
                    var sheet = workbookPart.Workbook.Descendants<Sheet>()
                                    .FirstOrDefault(s => string.IsNullOrEmpty(sheetName) || string.Equals(s.Name?.Value, sheetName, StringComparison.OrdinalIgnoreCase))
                                ?? throw new InvalidOperationException($"The workbook has no sheet '{sheetName}'.");
                    var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    // Open XML stores only the rows that hold something, so this is the first
                    // stored row, which need not be row 1.
                    var firstRow = worksheetPart.Worksheet.Descendants<Row>().FirstOrDefault();
                    var shared = workbookPart.SharedStringTablePart?.SharedStringTable;
                    // The names come from the cells the row stores, without RowTexts' padding, so
                    // after a skipped header cell the later names sit one place earlier than in
                    // GetExcelDataAsync's columns.
                    return firstRow == null ? new List<string>() : firstRow.Elements<Cell>().Select(c => CellText(c, shared)).ToList();
                }
            });
        }

        public Task<List<string>> GetExcelSheetsAsync(string filePath)
        {
            return Task.Run(() =>
            {
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var document = SpreadsheetDocument.Open(stream, false))
                    return document.WorkbookPart.Workbook.Descendants<Sheet>().Select(s => s.Name?.Value).ToList();
            });
        }

        public Task<System.Data.DataTable> GetExcelDataAsync(string filePath, string sheetName, int headerRowIndex)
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
                    var shared = workbookPart.SharedStringTablePart?.SharedStringTable;
                    // headerRowIndex counts stored rows, not sheet row numbers, and a negative
                    // value counts as 0; with only rows 1 and 3 stored, an index of 1 picks row 3.
                    var rows = worksheetPart.Worksheet.Descendants<Row>().Skip(Math.Max(0, headerRowIndex)).Select(r => RowTexts(r, shared)).ToList();
                    var table = new System.Data.DataTable(sheet.Name?.Value);
                    if (rows.Count == 0)
                        return table;
                    var header = rows[0];
                    for (int i = 0; i < header.Count; i++)
                        table.Columns.Add(string.IsNullOrEmpty(header[i]) || table.Columns.Contains(header[i]) ? $"Column{i + 1}" : header[i], typeof(string));
                    foreach (var texts in rows.Skip(1))
                    {
                        var row = table.NewRow();
                        // Cells past the last header column are dropped and missing ones become
                        // empty texts; stored rows whose cells are all empty are still added.
                        for (int i = 0; i < table.Columns.Count; i++)
                            row[i] = i < texts.Count ? texts[i] : string.Empty;
                        table.Rows.Add(row);
                    }
                    return table;
                }
            });
        }

        /// <summary>A row's cell texts by column position (a cell skipped in the file leaves an empty text).</summary>
        private static List<string> RowTexts(Row row, SharedStringTable shared)
        {
            var texts = new List<string>();
            foreach (var cell in row.Elements<Cell>())
            {
                // A cell without a reference takes the next position after the texts so far.
                int column = ColumnIndex(cell.CellReference?.Value) ?? texts.Count;
                // Pads with empty texts for cells the file skips: cells A1 and C1 give a, (empty),
                // c.
                while (texts.Count < column)
                    texts.Add(string.Empty);
                texts.Add(CellText(cell, shared));
            }
            return texts;
        }

        /// <summary>The zero-based column of a cell reference ("A1" gives 0, "AB7" gives 27); null without one.</summary>
        private static int? ColumnIndex(string reference)
        {
            if (string.IsNullOrEmpty(reference))
                return null;
            int index = 0;
            // Base 26 over the leading letters: for AB7, A gives 1, then B gives 1*26+2 = 28, and
            // subtracting 1 makes 27.
            foreach (char c in reference.TakeWhile(char.IsLetter))
                index = index * 26 + (char.ToUpperInvariant(c) - 'A' + 1);
            return index - 1;
        }

        /// <summary>The text of a cell: an inline string, a shared string or the plain value.</summary>
        public static string CellText(Cell cell, SharedStringTable shared)
        {
            if (cell.DataType?.Value == CellValues.InlineString)
                return cell.InlineString?.InnerText ?? string.Empty;
            string value = cell.CellValue?.Text ?? string.Empty;
            // A shared string's stored value is an index into the workbook's shared string table,
            // whose entry holds the text.
            if (cell.DataType?.Value == CellValues.SharedString && shared != null && int.TryParse(value, out int index))
                return shared.ElementAt(index).InnerText;
            // Numbers, booleans and dates come back as stored, with no number format applied, so a
            // date reads as its serial number.
            return value;
        }

        /// <summary>
        /// Each call opens and closes its own file, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
