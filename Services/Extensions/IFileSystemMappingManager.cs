using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Mapping;

namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>
    /// The file properties the user keeps as source columns of the file system mappings, kept
    /// between runs in FileSystemColumnMapping.json of the program's local store (AppData\Cyrenex).
    /// </summary>
    public interface IFileSystemMappingManager
    {
        /// <summary>The saved columns, in the order saved; none gives an empty list.</summary>
        List<FileSystemColumn> GetAllColumns();

        /// <summary>Adds the columns to the saved ones (a name saved already is not added twice).</summary>
        void SaveColumns(List<string> columnNames);

        /// <summary>Removes every saved column.</summary>
        void DeleteColumns();
    }
}
