using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>
    /// The metadata spreadsheet of a file-system import: one row a file, to be filled in and imported
    /// back by path (ISKImportFilesByPath).
    /// </summary>
    public interface ISKExportFilesInfoToExcel : IDisposable
    {
        /// <summary>
        /// The rows of the files among items (folders are left out: the import makes them from the
        /// target paths): source path, file name, target folder below the library, the file's dates
        /// and author, then one column a mapped destination column of template holding the file's
        /// value of its mapped source field.
        /// </summary>
        Task<DataTable> StartFsExportToExcel(List<SKFileSystemTree> items, Resource targetList, ImportCopyOptionsMessage options, ContentMigrationTemplateMessage template);
    }
}
