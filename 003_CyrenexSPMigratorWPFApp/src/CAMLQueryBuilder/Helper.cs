/*
 * Static helpers for the query builder. FormatXml re-indents an XML string and uses single quotes
 * for attribute values. OpenFile writes text to a file in the application folder and opens that
 * file with its associated program.
 */
using Cyrenex.SPMigrator.SKModels;
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    public class Helper
    {
        #region + Methods

        #region - FormatXml
        /// <summary>
        /// FormatedXml
        /// </summary>
        /// <param name="unformattedXml"></param>
        /// <returns></returns>
        public static string FormatXml(string unformattedXml)
        {
            // A null or empty input returns an empty string. Malformed XML makes LoadXml throw.
            if (string.IsNullOrEmpty(unformattedXml))
                return string.Empty;

            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(unformattedXml);

            var stringBuilder = new StringBuilder();
            using (var xmlTextWriter = new XmlTextWriter(new StringWriter(stringBuilder)))
            {
                // Attributes come out single-quoted, for example <FieldRef Name='Title' />.
                xmlTextWriter.QuoteChar = '\'';
                xmlTextWriter.Formatting = Formatting.Indented;
                xmlDocument.WriteTo(xmlTextWriter);
            }

            return stringBuilder.ToString();
        }
        #endregion - FormatXml

        #region - OpenFile
        /// <summary>
        /// OpenFile
        /// </summary>
        /// <param name="result"></param>
        /// <param name="extension"></param>
        /// <param name="fileName"></param>
        public static void OpenFile(string result, string extension, string fileName)
        {
            try
            {
                // The path is BaseDirectory + fileName + "." + extension. For example, "Query" and
                // "xml" give "<app folder>Query.xml", and any existing file with that name is
                // overwritten.
                var fullPath = AppDomain.CurrentDomain.BaseDirectory + fileName + "." + extension;
                using (var writer = new StreamWriter(fullPath))
                {
                    writer.WriteLine(result);
                }
                // The file is opened with whatever program the shell associates with its
                // extension.
                System.Diagnostics.Process.Start(fullPath);
            }
            catch
            {
                throw;
            }
        }
        #endregion - OpenFile

        public DataTable GetItems(Resource list, string query)
        {
            return null;
        }

        #endregion + Methods
    }
}
