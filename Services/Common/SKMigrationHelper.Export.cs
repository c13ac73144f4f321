/*
 * Reads the z:row elements the Lists web service returns, whose field values sit in attributes
 * named "ows_" plus the field's internal name. IsFolder feeds GetSpSiteObject.
 * FillDataRowForExport runs every raw value through ExportText before it lands in the export
 * table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Common
{
    public partial class SKMigrationHelper
    {
        public bool IsFolder(XmlNode item)
        {
            // The Lists web service writes FSObjType as "1" or as a lookup "id;#1".
            string value = item?.Attributes?["ows_FSObjType"]?.Value;
            // A bare "21" is not a folder, since only the exact "1" or a value ending in ";#1"
            // counts. "0", "21;#0" and a missing attribute all give false.
            return value != null && (value == "1" || value.EndsWith(";#1", StringComparison.Ordinal));
        }

        public string GetFileNameForSPFolderOrFile(XmlNode item, bool replaceSpecialChars, string replaceWith)
        {
            string name = SKHelper.GetFileLeafRefUrl(item);
            if (string.IsNullOrEmpty(name))
            {
                string fileRef = SKHelper.GetFileRefUrl(item);
                // When FileLeafRef is empty, the name is the last segment of FileRef, so "Shared
                // Documents/a/b.docx" gives "b.docx". With neither value present, the name is
                // empty.
                name = string.IsNullOrEmpty(fileRef) ? string.Empty : fileRef.Substring(fileRef.LastIndexOf('/') + 1);
            }
            return replaceSpecialChars ? SKHelper.ReplaceSpecialChar(name, replaceWith) : name;
        }

        public SharePointSiteObject GetSpSiteObject(XmlNode item, SKListOrLibrary list)
        {
            if (IsFolder(item))
                return SharePointSiteObject.SharePointFolder;
            // A folder wins over the list's kind. A null list falls to the List case.
            return list?.SPSiteObject == SharePointSiteObject.Library || list?.BaseType == BaseType.DocumentLibrary ? SharePointSiteObject.File : SharePointSiteObject.List;
        }

        public void FillDataRowForExport(List<SKField> fields, XmlNode item, DataRow dataRow, DataTable table, int lcid)
        {
            CultureInfo culture;
            // An LCID with no matching culture falls back to the invariant culture rather than
            // failing the export.
            try { culture = new CultureInfo(lcid); }
            catch (CultureNotFoundException) { culture = CultureInfo.InvariantCulture; }

            foreach (var field in fields ?? new List<SKField>())
            {
                // Fields without an internal name, or without a column in the table, are skipped.
                // A field missing from the row still writes an empty string to its column.
                if (string.IsNullOrEmpty(field.InternalName) || !table.Columns.Contains(field.InternalName))
                    continue;
                string value = item?.Attributes?["ows_" + field.InternalName]?.Value;
                dataRow[field.InternalName] = ExportText(value, field.FieldTypeAsString, culture);
            }
        }

        /// <summary>
        /// The text a value is written as: lookup and user values lose their "id;#" parts (several
        /// values are joined with ";"), dates are written in the list's culture.
        /// </summary>
        private static string ExportText(string value, string fieldType, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            // The value is read as UTC and kept in UTC, then written in the culture's general date
            // and time format. Text that does not parse as a date falls through to the checks
            // below.
            if (fieldType == "DateTime" && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date))
                return date.ToString(culture);
            if (value.Contains(";#"))
            {
                var parts = value.Split(new[] { ";#" }, StringSplitOptions.None);
                // "1;#Alice;#2;#Bob" pairs ids with texts; ";#a;#b;#" is a multi-choice value.
                bool idPairs = parts.Length >= 2 && parts.Where((p, i) => i % 2 == 0).All(p => p.Length > 0 && p.All(char.IsDigit));
                var texts = idPairs ? parts.Where((p, i) => i % 2 == 1) : parts;
                return string.Join(";", texts.Where(t => t.Length > 0));
            }
            return value;
        }
    }
}
