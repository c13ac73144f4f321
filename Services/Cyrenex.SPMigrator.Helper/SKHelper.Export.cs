using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Helper
{
    /// <summary>Name, row and task-count helpers of the export to the file system.</summary>
    public static partial class SKHelper
    {
        /// <summary>
        /// Replaces the characters a Windows file or folder name can't hold (\ / : * ? " &lt; &gt; |
        /// and control characters) with replaceWith ("" when null). A null name stays null.
        /// </summary>
        public static string ReplaceSpecialChar(string name, string replaceWith)
        {
            if (name == null)
                return null;
            return Regex.Replace(name, "[\\\\/:*?\"<>|\\x00-\\x1f]", (replaceWith ?? string.Empty).Replace("$", "$$"));
        }

        /// <summary>How many tasks to run at once: maxThreads, but at least minimum (and at least 1).</summary>
        public static int NumberOfTasks(int maxThreads, int minimum)
        {
            return Math.Max(Math.Max(maxThreads, minimum), 1);
        }

        /// <summary>A report row for an object, with its action and status set from the start.</summary>
        public static TransferredItem CreateItemDetails(string title, string objectType, SharePointSiteObject siteObject, MigrationConfigPackage migrationConfig,
            string sourceSiteUrl, string destinationPath, MigrateAction action, ItemMigrationStatus status)
        {
            return new TransferredItem
            {
                Title = title,
                Type = objectType,
                SPObject = siteObject,
                SessionId = migrationConfig?.Report?.Id,
                Date = DateTime.Now,
                SourceSiteUrl = sourceSiteUrl,
                SourcePath = sourceSiteUrl,
                DestinationPath = destinationPath,
                Action = action,
                Status = status,
                Details = string.Empty
            };
        }

        /// <summary>
        /// The server-relative URL of a list row (its ows_FileRef), without the "id;#" prefix the
        /// Lists web service puts before lookup values.
        /// </summary>
        public static string GetFileRefUrl(XmlNode item)
        {
            return LookupText(item?.Attributes?["ows_FileRef"]?.Value);
        }

        /// <summary>The file or folder name of a list row (its ows_FileLeafRef), without the "id;#" prefix.</summary>
        public static string GetFileLeafRefUrl(XmlNode item)
        {
            return LookupText(item?.Attributes?["ows_FileLeafRef"]?.Value);
        }

        private static string LookupText(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value ?? string.Empty;
            int index = value.IndexOf(";#", StringComparison.Ordinal);
            return index >= 0 && value.Substring(0, index).All(char.IsDigit) ? value.Substring(index + 2) : value;
        }

        /// <summary>
        /// The internal name SharePoint gives a display name: characters other than letters, digits
        /// and '_' are written as _xHHHH_ (a space as _x0020_).
        /// </summary>
        public static string EncodeFieldName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            var builder = new System.Text.StringBuilder();
            foreach (char c in name)
            {
                if (char.IsLetterOrDigit(c) || c == '_')
                    builder.Append(c);
                else
                    builder.Append("_x").Append(((int)c).ToString("x4")).Append('_');
            }
            return builder.ToString();
        }
    }
}
