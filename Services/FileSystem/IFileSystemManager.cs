using System;
using System.Collections.Generic;
using System.IO;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.FileSystem
{
    /// <summary>The machine's drives and the date-range filter of a file system import.</summary>
    public interface IFileSystemManager : IDisposable
    {
        DriveInfo[] GetDrivesInfo();

        /// <summary>The tree without the files whose date (created or modified, as the filter says) falls outside its range; folders stay.</summary>
        List<SKFileSystemTree> FilterFileSystemByDate(List<SKFileSystemTree> fileSystemTree, ContentMigrationTemplateMessage filter);
    }
}
