/*
 * Builds an in-memory table with one row per file of a file-system tree. Six fixed columns hold
 * the source path, name, target folder and the file's stamps and author. One more column per
 * mapped destination field is filled from the file's own properties. Columns are named by a
 * field's display name, falling back to its internal name. Cancellation is checked per file, and
 * the finished table is returned already completed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Lists the files of a file-system tree as the rows of a metadata spreadsheet.</summary>
    public class SKExportFilesInfoToExcel : SKMigratorBase, ISKExportFilesInfoToExcel
    {
        /// <summary>
        /// These are the headers of the three path columns; the fill code below writes them by
        /// these names.
        /// </summary>
        public const string SourcePathColumn = "Source Path";
        public const string FileNameColumn = "File Name";
        public const string TargetPathColumn = "Target Path";

        public SKExportFilesInfoToExcel(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task<DataTable> StartFsExportToExcel(List<SKFileSystemTree> items, Resource targetList, ImportCopyOptionsMessage options, ContentMigrationTemplateMessage template)
        {
            // The fixed columns are added first, so the mapping filter below can see them.
            var table = new DataTable();
            foreach (var column in new[] { SourcePathColumn, FileNameColumn, TargetPathColumn, "Created", "Modified", "Author" })
                table.Columns.Add(column);
            // A mapping whose field name matches a fixed column, such as one displayed as
            // "Created", is dropped, so the fixed value is never overwritten. Two mappings of the
            // same field name share one column, and the later mapping's value is the one kept.
            var mappings = (template?.ColumnMappings ?? new List<SKFieldMappingInfo>())
                .Where(m => m.DestField != null && !table.Columns.Contains(FieldName(m.DestField))).ToList();
            foreach (var mapping in mappings)
                if (!table.Columns.Contains(FieldName(mapping.DestField)))
                    table.Columns.Add(FieldName(mapping.DestField));
            // Only items typed FileSystemFile become rows; folders and other types are left out.
            foreach (var file in (items ?? new List<SKFileSystemTree>()).Where(i => SharePointSiteObject.FileSystemFile.Equals(i.Type)))
            {
                // A cancel throws out of the loop and the partly filled table is not returned.
                OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                var row = table.NewRow();
                row[SourcePathColumn] = file.FullUrl;
                row[FileNameColumn] = file.Name;
                // Backslashes become slashes so that one parent-folder rule fits both forms.
                string url = (file.Url ?? string.Empty).Replace('\\', '/');
                // Example: "\Docs\2020\a.txt" becomes "/Docs/2020/a.txt", then "/Docs/2020", then
                // "Docs/2020"; a bare "a.txt" gives an empty target path.
                row[TargetPathColumn] = url.Contains("/") ? url.Substring(0, url.LastIndexOf('/')).Trim('/') : string.Empty;
                row["Created"] = file.Created;
                row["Modified"] = file.Modified;
                row["Author"] = file.Author;
                foreach (var mapping in mappings)
                    row[FieldName(mapping.DestField)] = mapping.MappedSourceFields?.Select(f => FileValue(file, f)).FirstOrDefault(v => v != null);
                table.Rows.Add(row);
            }
            return Task.FromResult(table);
        }

        private static string FieldName(SKField field) => string.IsNullOrEmpty(field.DisplayName) ? field.InternalName : field.DisplayName;

        /// <summary>The file's value of a source field (the file system's own properties, by name); null for any other.</summary>
        private static string FileValue(SKFileSystemTree file, SKField field)
        {
            // The internal name is used when it is not null, so an empty internal name does not
            // fall back to the display name. "FileLeafRef" lowercases to "fileleafref" and gives
            // the file name.
            switch ((field?.InternalName ?? field?.DisplayName ?? string.Empty).ToLowerInvariant())
            {
                case "name":
                case "filename":
                case "fileleafref":
                    return file.Name;
                case "title":
                    // A file with no extension-less name gets its full name as the title.
                    return file.NameWithOutExtension ?? file.Name;
                case "created":
                    return file.Created;
                case "modified":
                    return file.Modified;
                case "author":
                case "createdby":
                case "editor":
                    return file.Author;
                case "size":
                    // The invariant culture keeps the digits free of group separators, for example
                    // 1048576.
                    return file.Size.ToString(System.Globalization.CultureInfo.InvariantCulture);
                default:
                    return null;
            }
        }
    }
}
