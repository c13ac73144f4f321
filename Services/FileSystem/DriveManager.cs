using System;
using System.IO;

namespace Cyrenex.SPMigrator.Services.FileSystem
{
    /// <summary>
    /// Checks the free space of the drive a store or a migration writes to; below five gigabytes the
    /// screens warn before they start.
    /// </summary>
    public class DriveManager : IDisposable
    {
        public const long MinimumFreeSpace = 5L * 1024 * 1024 * 1024;

        /// <summary>
        /// Whether the drive of path (a folder path or a drive letter; C: when empty) has less than
        /// MinimumFreeSpace free.
        /// </summary>
        public bool HasCDriveHasLessSpace(string path)
        {
            var root = string.IsNullOrEmpty(path) ? "C" : (Path.GetPathRoot(path) is string r && r.Length > 0 ? r : path);
            var drive = new DriveInfo(root);
            return drive.IsReady && drive.AvailableFreeSpace < MinimumFreeSpace;
        }

        public void Dispose()
        {
        }
    }
}
