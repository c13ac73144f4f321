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
            var dataSet = new DataSet();
            dataSet.Tables.Add(table.Copy());
            return CreateExcelDocument(dataSet, filePath);
        }

        /// <summary>Each table becomes a sheet named after it, in order; an existing file is replaced.</summary>
        public SKResult CreateExcelDocument(DataSet dataSet, string filePath)
        {
            try
            {
                using (var document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook))
                {
                    var workbookPart = document.AddWorkbookPart();
                    workbookPart.Workbook = new Workbook();
                    var sheets = workbookPart.Workbook.AppendChild(new Sheets());
                    uint sheetId = 1;
                    foreach (DataTable table in dataSet.Tables)
                    {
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
                        string name = string.IsNullOrEmpty(table.TableName) ? "Sheet" + sheetId : table.TableName;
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
        /// Writes the table as comma-separated text (UTF-8), the column names first. A value holding
        /// a comma, quote or line break is quoted, its quotes doubled.
        /// </summary>
        public SKResult CreateExcelDocumentInCSV(DataTable table, string filePath)
        {
            try
            {
                var builder = new StringBuilder();
                builder.AppendLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName))));
                foreach (DataRow dataRow in table.Rows)
                {
                    if (dataRow.RowState == DataRowState.Deleted)
                        continue;
                    builder.AppendLine(string.Join(",", dataRow.ItemArray.Select(v => Quote(v == null || v == DBNull.Value ? string.Empty : Convert.ToString(v)))));
                }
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
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        private static Row Row(System.Collections.Generic.IEnumerable<string> values)
        {
            var row = new Row();
            foreach (string value in values)
                row.AppendChild(new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(value ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve }) });
            return row;
        }

        public void Dispose()
        {
        }
    }
}
