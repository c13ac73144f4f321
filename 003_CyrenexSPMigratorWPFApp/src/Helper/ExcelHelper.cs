/*
 * Helpers for building OpenXML spreadsheet cells and sheet entries, where every cell holds string
 * data.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
	public static class ExcelHelper
	{
		public static Cell CreateCell(string value)
		{
			var cell = new Cell() { DataType = CellValues.String };
			cell.CellValue = new CellValue(value);
			return cell;
		}
		/// <summary>
		/// The new sheet id is one above the highest existing id, or 1 when there are no sheets;
		/// ids 1 and 3 give 4. The sheet is returned without being added to sheets.
		/// </summary>
		public static Sheet CreateSheet(string relationshipId, string name, Sheets sheets)
		{
			uint sheetId = 1;
			if (sheets.Elements<Sheet>().Any())
			{
				sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
			}
			Sheet sheet = new Sheet()
			{
				Id = relationshipId,
				SheetId = sheetId,
				Name = name
			};

			return sheet;
		}
	}
}
