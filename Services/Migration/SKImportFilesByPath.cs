/*
 * Imports the files that a spreadsheet lists by local path. Each row gives a source path, an
 * optional file name and an optional target folder. Folder entries are collected once per path,
 * and each file entry stays paired with its row. Files that do not exist are reported as failed
 * and left out. The tree goes to the file-system importer, and afterwards ApplyMetadata looks up
 * each uploaded file and writes the row's mapped column values to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>
    /// Imports the files a spreadsheet lists by path: the rows become a file-system tree (the folders
    /// the target paths name, then the files) that the file-system importer uploads, after which each
    /// file gets the values of the row's mapped columns.
    /// </summary>
    public class SKImportFilesByPath : SKMigratorBase, ISKImportFilesByPath
    {
        public SKImportFilesByPath(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public Task StartImportFsToSp(string excelFilePath, string sheetName, string targetResourceId, string siteUrl,
            string sourcePathColumn, string targetPathColumn, string fileNameColumn,
            ContentMigrationTemplateMessage template, ImportCopyOptionsMessage importOptions, IExcelManager excelManager)
        {
            // The id alone becomes a Library resource, so TargetList can find the list only by
            // that id.
            return StartImportFilesByPathToSp(excelFilePath, sheetName, new Resource(SharePointSiteObject.Library) { ID = targetResourceId }, siteUrl,
                sourcePathColumn, targetPathColumn, fileNameColumn, template, importOptions, excelManager);
        }

        public async Task StartImportFilesByPathToSp(string excelFilePath, string sheetName, Resource target, string siteUrl,
            string sourcePathColumn, string targetPathColumn, string fileNameColumn,
            ContentMigrationTemplateMessage template, ImportCopyOptionsMessage importOptions, IExcelManager excelManager)
        {
            var config = OMigrationConfigPackage;
            DataTable sheet = await excelManager.GetExcelDataAsync(excelFilePath, sheetName, 0);
            // A missing source column stops the run before anything is imported.
            if (!sheet.Columns.Contains(sourcePathColumn))
                throw new InvalidOperationException($"The sheet '{sheetName}' has no column '{sourcePathColumn}'.");

            var files = new List<Tuple<SKFileSystemTree, DataRow>>();
            // Folder keys ignore case, so "/A" and "/a" from different rows make one folder, and
            // the first spelling is kept.
            var folders = new Dictionary<string, SKFileSystemTree>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in sheet.Rows)
            {
                string sourcePath = Value(row, sourcePathColumn);
                // A row with a blank source path is skipped without any report.
                if (string.IsNullOrWhiteSpace(sourcePath))
                    continue;
                // The file-name column is optional; a blank cell there falls back to the name in
                // the source path.
                string name = string.IsNullOrEmpty(fileNameColumn) ? Path.GetFileName(sourcePath) : Value(row, fileNameColumn);
                if (string.IsNullOrWhiteSpace(name))
                    name = Path.GetFileName(sourcePath);
                // The folder comes from FolderBelowLibrary, which looks up the target list again
                // for each row that has a target path.
                string folder = string.IsNullOrEmpty(targetPathColumn) ? string.Empty : FolderBelowLibrary(Value(row, targetPathColumn), target, siteUrl);
                // A missing file is reported as failed, and its folders are not added because the
                // folder loop comes after this check.
                if (!File.Exists(sourcePath))
                {
                    ReportMissing(sourcePath, name, siteUrl);
                    continue;
                }
                // Each folder of the target path is created before the files, parents first.
                string path = string.Empty;
                // Example: "A/B" adds "/A" and "/A/B" to the folders when they are not there yet.
                foreach (var segment in folder.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    path += "/" + segment;
                    if (!folders.ContainsKey(path))
                        folders[path] = new SKFileSystemTree { ID = path, Name = segment, Url = path, FullUrl = path, Type = SharePointSiteObject.FileSystemFolder };
                }
                // The times are written in local time in a form that the importer's date parsing
                // reads back. With no folder, Url is "/name"; otherwise it is, for example,
                // "/A/B/name". No author is set, so none is written.
                var info = new FileInfo(sourcePath);
                files.Add(Tuple.Create(new SKFileSystemTree
                {
                    ID = sourcePath,
                    Name = name,
                    Url = path + "/" + name,
                    FullUrl = sourcePath,
                    Size = info.Length,
                    Created = info.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    Modified = info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    Type = SharePointSiteObject.FileSystemFile
                }, row));
            }

            using (var importer = MigrationBaseFactory.GetInstance<ISKFileSystemToSPImporter>())
                await importer.StartImportFromFsToSP(folders.Values.Concat(files.Select(f => f.Item1)).ToList(), target, siteUrl, importOptions, template);
            // Metadata runs only after the whole import, so every created item already exists.
            await ApplyMetadata(files, target, siteUrl, template);
        }

        /// <summary>The row's values of the mapped columns become the imported file's field values.</summary>
        private async Task ApplyMetadata(List<Tuple<SKFileSystemTree, DataRow>> files, Resource target, string siteUrl, ContentMigrationTemplateMessage template)
        {
            // Only mappings with a destination field and a source field are applied.
            var mappings = (template?.FileSystemColumnMappings ?? new List<SKFieldMappingInfo>())
                .Where(m => m.DestField != null && m.MappedSourceFields?.Count > 0).ToList();
            // No mappings, or no files, means no destination lookup either.
            if (mappings.Count == 0 || files.Count == 0)
                return;
            // The same arguments give the same base folder that the importer built its paths
            // under.
            var list = SKFileSystemToSPImporter.TargetList(OMigrationConfigPackage.DestinationConnection, target, siteUrl, out string baseFolder);
            var destList = SharePointRequest.ToModel(list);
            using (var helper = MigrationBaseFactory.GetInstance<ISKFileSystemToSPHelper>())
            {
                foreach (var file in files)
                {
                    OMigrationConfigPackage.CancellationToken.ThrowIfCancellationRequested();
                    var row = file.Item2;
                    // Each mapping reads only its first source column. Mappings whose column is
                    // not in the sheet are skipped, and empty values are dropped.
                    var values = mappings.Where(m => row.Table.Columns.Contains(m.MappedSourceFields[0].InternalName))
                        .Select(m => new SKListItemFieldInfo(m.DestField.InternalName, m.DestField.FieldTypeAsString, m.DestField.FieldTypeAsString, Value(row, m.MappedSourceFields[0].InternalName)))
                        .Where(v => !string.IsNullOrEmpty(v.Value)).ToList();
                    // Url starts with '/', so the base folder's trailing slash is trimmed first.
                    string destPath = baseFolder.TrimEnd('/') + file.Item1.Url;
                    // A file the import refused or skipped under another name has no item here.
                    if (values.Count == 0 || SharePointRequest.ItemAt(list.Web, destPath) == null)
                        continue;
                    var result = await helper.UpdateMetaDataOfFile(destList, file.Item1.FullUrl, destPath, new FileMetadata { FieldValues = values });
                    // A failure here is only logged; the item's transfer status is not changed.
                    if (!string.IsNullOrEmpty(result.Item2))
                        OMigrationConfigPackage.Logger?.LogInfoMessage($"StartImportFilesByPathToSp: The metadata of '{destPath}' could not be set: {result.Item2}");
                }
            }
        }

        /// <summary>
        /// The target column's folder below the library: a server-relative URL into the library (or
        /// the target folder) loses that part; backslashes count as slashes.
        /// </summary>
        private string FolderBelowLibrary(string value, Resource target, string siteUrl)
        {
            // Example: "\sites\x\Docs\A\B\" becomes "sites/x/Docs/A/B".
            string folder = (value ?? string.Empty).Replace('\\', '/').Trim().Trim('/');
            if (folder.Length == 0)
                return folder;
            var list = SKFileSystemToSPImporter.TargetList(OMigrationConfigPackage.DestinationConnection, target, siteUrl, out string baseFolder);
            // The base folder is tried before the root, so a deeper prefix is stripped first. With
            // the base "/sites/x/Docs/2020" and the root "/sites/x/Docs", "sites/x/Docs/2020/A"
            // and "sites/x/Docs/A" both give "A", and "sites/x/Docs" gives "". A value that
            // matches neither prefix is returned as is and taken as relative to the base folder.
            foreach (var root in new[] { baseFolder, list.RootFolderUrl })
            {
                string prefix = root.Trim('/') + "/";
                if (folder.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return folder.Substring(prefix.Length);
                if (folder.Equals(root.Trim('/'), StringComparison.OrdinalIgnoreCase))
                    return string.Empty;
            }
            return folder;
        }

        private void ReportMissing(string sourcePath, string name, string siteUrl)
        {
            var config = OMigrationConfigPackage;
            // The row follows the importer's pattern: it is reported once, then appended with its
            // error status.
            var row = MigrationHelper.CreateItemDetails(name, SharePointSiteObject.File.ToString(), SharePointSiteObject.File, config, sourcePath, siteUrl, sourceObjectPath: sourcePath);
            config.NotifyItemTransferred(row);
            MigrationHelper.ItemErrorStatusInitializer(row, $"The file '{sourcePath}' does not exist.");
            config.NotifyItemTransferred(row, SaveMode.Append);
        }

        /// <summary>
        /// A null or empty column name, or a column the sheet lacks, gives null. DBNull becomes an
        /// empty string, and the text is trimmed.
        /// </summary>
        private static string Value(DataRow row, string column) =>
            !string.IsNullOrEmpty(column) && row.Table.Columns.Contains(column) ? Convert.ToString(row[column])?.Trim() : null;
    }
}
