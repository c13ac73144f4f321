using System.Collections.Generic;
using ZetaLongPaths;

namespace Cyrenex.SPMigrator.Services.FileSystem
{
    /// <summary>
    /// Lists a folder's sub-folders and files (long paths too). A folder that cannot be read gives one
    /// entry with IsError and ErrorMessage set in place of its content.
    /// </summary>
    public interface IZetaFileSystemManager
    {
        IEnumerable<ZlpDirectoryInfo> GetSubdirectories(string path);

        /// <summary>The folder's files, read at once.</summary>
        IEnumerable<ZlpFileInfo> GetFiles(string path);

        /// <summary>The folder's files, read as they are enumerated (large folders).</summary>
        IEnumerable<ZlpFileInfo> GetEnumerateFiles(string path);
    }
}
