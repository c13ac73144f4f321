/*
 * Persists the file system source column names through a JsonStore of FileSystemColumn bound to
 * one file name. GetAllColumns returns what the store reads, SaveColumns merges new names into the
 * list and DeleteColumns empties it; both changes go through the store's Update, whose callback
 * edits the items and returns whether they changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels.Mapping;

namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>
    /// Keeps the file system source columns as a JSON list in FileSystemColumnMapping.json of the
    /// program's local store; the dialogs read the columns only when that file exists.
    /// </summary>
    public class FileSystemMappingManager : IFileSystemMappingManager
    {
        public const string FileName = "FileSystemColumnMapping.json";

        private readonly JsonStore<FileSystemColumn> _store;

        public FileSystemMappingManager()
            : this(JsonStore<FileSystemColumn>.DefaultFolder)
        {
        }

        public FileSystemMappingManager(string storeFolderPath)
        {
            _store = new JsonStore<FileSystemColumn>(storeFolderPath, FileName);
        }

        public List<FileSystemColumn> GetAllColumns() => _store.ReadAll();

        public void SaveColumns(List<string> columnNames)
        {
            // A null list is ignored, so it never clears the saved columns.
            if (columnNames == null)
                return;
            _store.Update(items =>
            {
                bool changed = false;
                // Blank names are skipped, and the check also sees names added earlier in this
                // same call, so saving ["Size", "size"] onto an empty store adds only "Size".
                foreach (var name in columnNames.Where(n => !string.IsNullOrWhiteSpace(n)))
                {
                    if (items.Any(c => string.Equals(c.ColumnName, name, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    items.Add(new FileSystemColumn { ColumnName = name });
                    changed = true;
                }
                // False when nothing was added, e.g. saving ["Author"] while "author" is stored.
                return changed;
            });
        }

        public void DeleteColumns() => _store.Update(items =>
        {
            items.Clear();
            // True even when the list was already empty.
            return true;
        });
    }
}
