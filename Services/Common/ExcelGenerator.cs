/*
 * Turns tabular data into spreadsheet files with the Open XML SDK, or into CSV text. A DataTable,
 * a DataSet or a sequence of objects all reach CreateExcelDocument(DataSet), which writes one
 * worksheet per table. ExportDataTableToExcel instead opens an existing workbook and appends a
 * sheet, so a large export can be written in chunks. Every sheet row is built by the shared Row
 * helper as inline-string cells, so no shared-string table or styles part is needed. The Excel and
 * CSV writers report failures through an SKResult rather than by throwing.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels.Common;

namespace Cyrenex.SPMigrator.Services.Common
{
    /// <summary>
    /// Writes tables to an .xlsx workbook (one sheet a table, the column names in the first row,
    /// every value as text) or to a .csv file.
    /// </summary>
    public class ExcelGenerator : IDisposable
    {
        public SKResult CreateExcelDocument(DataTable table, string filePath)
        {
            // The table is copied because a DataTable can belong to only one DataSet: adding the
            // caller's table directly throws when it already sits in another set, and otherwise
            // ties it to this one.
            var dataSet = new DataSet();
            dataSet.Tables.Add(table.Copy());
            return CreateExcelDocument(dataSet, filePath);
        }

        /// <summary>Each table becomes a sheet named after it, in order; an existing file is replaced.</summary>
        public SKResult CreateExcelDocument(DataSet dataSet, string filePath)
        {
            try
            {
                // Create replaces a file already at filePath. The package is written out when the
                // document is disposed, so the file is complete only once this using block exits.
                using (var document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook))
                {
                    var workbookPart = document.AddWorkbookPart();
                    workbookPart.Workbook = new Workbook();
                    var sheets = workbookPart.Workbook.AppendChild(new Sheets());
                    // Sheet ids start at 1 and rise by one per table, so three tables get ids 1, 2
                    // and 3. The id also names a table that has no name, so the second such table
                    // becomes "Sheet2".
                    uint sheetId = 1;
                    foreach (DataTable table in dataSet.Tables)
                    {
                        var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                        var sheetData = new SheetData();
                        worksheetPart.Worksheet = new Worksheet(sheetData);
                        // The header row comes first and holds the column names in column order,
                        // so every data row below lines up with it by position.
                        sheetData.AppendChild(Row(table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                        foreach (DataRow dataRow in table.Rows)
                        {
                            // Deleted rows are skipped because reading ItemArray of a row in that
                            // state throws DeletedRowInaccessibleException.
                            if (dataRow.RowState == DataRowState.Deleted)
                                continue;
                            // Null and DBNull become empty text. Any other value goes through
                            // Convert.ToString in the current culture, so numbers and dates land
                            // in the sheet as text, not as numeric cells.
                            sheetData.AppendChild(Row(dataRow.ItemArray.Select(v => v == null || v == DBNull.Value ? string.Empty : Convert.ToString(v))));
                        }
                        string name = string.IsNullOrEmpty(table.TableName) ? "Sheet" + sheetId : table.TableName;
                        // The Sheet entry links the workbook to its worksheet part through the
                        // relationship id. Without it the part exists in the package but no tab
                        // shows it.
                        sheets.AppendChild(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = sheetId++, Name = name });
                    }
                    workbookPart.Workbook.Save();
                }
                return new SKResult { IsSuccess = true };
            }
            catch (Exception ex)
            {
                return new SKResult { IsSuccess = false, Message = ex.GetExceptionMessage() };
            }
        }

        /// <summary>
        /// Writes one chunk of a large export: the first chunk (firstTime) makes a new workbook, each
        /// later one is added to the existing file as a sheet of its own (its name numbered when the
        /// workbook has it already).
        /// </summary>
        public SKResult ExportDataTableToExcel(DataTable table, string filePath, bool firstTime)
        {
            // A null table is rejected before any file is touched.
            if (table == null)
                return new SKResult { IsSuccess = false, Message = "There is no data to export." };
            // The first chunk, or any chunk whose file has gone missing, starts a fresh workbook
            // instead of appending.
            if (firstTime || !File.Exists(filePath))
                return CreateExcelDocument(table, filePath);
            try
            {
                using (var document = SpreadsheetDocument.Open(filePath, true))
                {
                    var workbookPart = document.WorkbookPart;
                    var sheets = workbookPart.Workbook.GetFirstChild<Sheets>() ?? workbookPart.Workbook.AppendChild(new Sheets());
                    // The taken names are collected so the new sheet's name can be made distinct
                    // below.
                    var names = sheets.Elements<Sheet>().Select(sh => sh.Name?.Value).ToList();
                    // The new id is one past the highest existing id: sheets with ids 1 and 3 give
                    // 4, and an empty workbook gives 1.
                    uint sheetId = sheets.Elements<Sheet>().Select(sh => sh.SheetId?.Value ?? 0u).DefaultIfEmpty(0u).Max() + 1;
                    string baseName = string.IsNullOrEmpty(table.TableName) ? "Sheet" : table.TableName;
                    string name = baseName;
                    // Numbering starts at 2. With "Items" and "Items (2)" taken, the loop tries
                    // "Items (2)" and then settles on "Items (3)". The comparison is exact, case
                    // included.
                    for (int n = 2; names.Contains(name); n++)
                        name = $"{baseName} ({n})";
                    var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    var sheetData = new SheetData();
                    worksheetPart.Worksheet = new Worksheet(sheetData);
                    sheetData.AppendChild(Row(table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                    foreach (DataRow dataRow in table.Rows)
                    {
                        if (dataRow.RowState == DataRowState.Deleted)
                            continue;
                        sheetData.AppendChild(Row(dataRow.ItemArray.Select(v => v == null || v == DBNull.Value ? string.Empty : Convert.ToString(v))));
                    }
                    sheets.AppendChild(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = sheetId, Name = name });
                    // Saving the workbook records the new Sheets entry. The rest of the package is
                    // written when the document is disposed.
                    workbookPart.Workbook.Save();
                }
                return new SKResult { IsSuccess = true };
            }
            catch (Exception ex)
            {
                return new SKResult { IsSuccess = false, Message = ex.GetExceptionMessage() };
            }
        }

        /// <summary>
        /// Writes the table as comma-separated text (UTF-8), the column names first. A value holding
        /// a comma, quote or line break is quoted, its quotes doubled.
        /// </summary>
        public SKResult CreateExcelDocumentInCSV(DataTable table, string filePath)
        {
            try
            {
                var builder = new StringBuilder();
                // Column names go through the same quoting as values, so a header holding a comma
                // still stays one field.
                builder.AppendLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName))));
                foreach (DataRow dataRow in table.Rows)
                {
                    if (dataRow.RowState == DataRowState.Deleted)
                        continue;
                    builder.AppendLine(string.Join(",", dataRow.ItemArray.Select(v => Quote(v == null || v == DBNull.Value ? string.Empty : Convert.ToString(v)))));
                }
                // WriteAllText replaces an existing file. UTF8Encoding(true) writes a byte order
                // mark first, which lets spreadsheet programs recognise the text as UTF-8.
                File.WriteAllText(filePath, builder.ToString(), new UTF8Encoding(true));
                return new SKResult { IsSuccess = true };
            }
            catch (Exception ex)
            {
                return new SKResult { IsSuccess = false, Message = ex.GetExceptionMessage() };
            }
        }

        private static string Quote(string value)
        {
            // Only values holding a comma, double quote, CR or LF are wrapped. For example, He
            // said "hi", ok becomes "He said ""hi"", ok", while plain text stays unquoted.
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        private static Row Row(System.Collections.Generic.IEnumerable<string> values)
        {
            var row = new Row();
            foreach (string value in values)
                row.AppendChild(new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(value ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve }) });
            return row;
        }

        /// <summary>
        /// Writes the rows as one sheet, a column a public property of T, named by its DisplayName
        /// (or Description) attribute, else by the property's name; properties marked
        /// [Browsable(false)] are left out. A property whose type is one of nestedTypes is spread
        /// into the columns of its own properties; a collection is written as its items joined by "; ".
        /// </summary>
        public SKResult CreateExcelDocumentWithAttributes<T>(System.Collections.Generic.IEnumerable<T> items, string filePath, params Type[] nestedTypes)
        {
            // Each column pairs its header with a getter that takes the row object. The list
            // follows the order reflection returns the properties in, and that order becomes the
            // column order of the sheet.
            var columns = new System.Collections.Generic.List<(string Name, Func<object, object> Value)>();
            foreach (var property in ReadableProperties(typeof(T)))
            {
                // The property is copied into a local so each lambda keeps the property of its own
                // iteration.
                var outer = property;
                if (nestedTypes != null && nestedTypes.Contains(property.PropertyType))
                {
                    foreach (var inner in ReadableProperties(property.PropertyType))
                    {
                        var innerProperty = inner;
                        // A nested column reads the outer property first. When that owner is null,
                        // the cell is left empty instead of throwing.
                        columns.Add((ColumnName(innerProperty), row => { var owner = outer.GetValue(row); return owner == null ? null : innerProperty.GetValue(owner); }));
                    }
                }
                else
                    columns.Add((ColumnName(outer), row => outer.GetValue(row)));
            }

            var table = new DataTable(typeof(T).Name);
            // Names are compared ignoring case. Columns "Title", "Title" and "title" become
            // "Title", "Title 2" and "title 3": the third clashes with "Title", then with "Title
            // 2".
            var names = new System.Collections.Generic.HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var column in columns)
            {
                string name = column.Name;
                for (int i = 2; !names.Add(name); i++)
                    name = column.Name + " " + i;
                table.Columns.Add(name, typeof(string));
            }
            // A null sequence gives a sheet with only the header row, and a null item gives a row
            // of empty cells.
            foreach (var item in items ?? Enumerable.Empty<T>())
                table.Rows.Add(columns.Select(c => (object)CellText(item == null ? null : c.Value(item))).ToArray());
            return CreateExcelDocument(table, filePath);
        }

        private static System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> ReadableProperties(Type type)
        {
            // Only readable public instance properties without index parameters are used, since
            // GetValue here passes no index. A property marked [Browsable(true)], or not marked at
            // all, is kept.
            return type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Where(p => !(Attribute.GetCustomAttribute(p, typeof(System.ComponentModel.BrowsableAttribute)) is System.ComponentModel.BrowsableAttribute b) || b.Browsable);
        }

        private static string ColumnName(System.Reflection.PropertyInfo property)
        {
            // DisplayName wins over Description. An empty attribute value falls through to the
            // next source, ending at the property name.
            if (Attribute.GetCustomAttribute(property, typeof(System.ComponentModel.DisplayNameAttribute)) is System.ComponentModel.DisplayNameAttribute display && !string.IsNullOrEmpty(display.DisplayName))
                return display.DisplayName;
            if (Attribute.GetCustomAttribute(property, typeof(System.ComponentModel.DescriptionAttribute)) is System.ComponentModel.DescriptionAttribute description && !string.IsNullOrEmpty(description.Description))
                return description.Description;
            return property.Name;
        }

        private static string CellText(object value)
        {
            if (value == null)
                return string.Empty;
            // Strings are tested before IEnumerable because a string is itself a sequence of chars
            // and would otherwise be written as "a; b; c". A List<int> holding 1 and 2 becomes "1;
            // 2".
            if (value is string text)
                return text;
            if (value is System.Collections.IEnumerable sequence)
                return string.Join("; ", sequence.Cast<object>().Select(v => Convert.ToString(v)));
            return Convert.ToString(value);
        }

        public void Dispose()
        {
        }
    }
}
