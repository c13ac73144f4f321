using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Cyrenex.SPMigrator.SKModels;
using ZetaLongPaths;

namespace Cyrenex.SPMigrator.Helper.Extensions
{
    /// <summary>What the file system explorers and imports read of drives, paths and file owners.</summary>
    public static class FileSystemExtensions
    {
        private const string LongPathPrefix = @"\\?\";
        private const string LongUncPrefix = @"\\?\UNC\";

        /// <summary>A drive as the explorers list it; a drive that is not ready has the size "0" (the explorers leave such drives out).</summary>
        public static FileInformation RetriveFileInfoFromDrives(this DriveInfo drive)
        {
            var info = new FileInformation
            {
                Name = drive.Name,
                Path = drive.RootDirectory.FullName,
                Type = DriveTypeName(drive.DriveType),
                Size = "0"
            };
            try
            {
                if (drive.IsReady)
                {
                    info.Size = Convert.ToString(drive.TotalSize);
                    info.Name = string.IsNullOrEmpty(drive.VolumeLabel) ? drive.Name : $"{drive.VolumeLabel} ({drive.Name.TrimEnd('\\', '/')})";
                    info.Created = drive.RootDirectory.CreationTime;
                    info.Modified = drive.RootDirectory.LastWriteTime;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return info;
        }

        private static string DriveTypeName(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Network: return "Mapped Drive";
                case DriveType.Removable: return "Removable Disk";
                case DriveType.CDRom: return "CD Drive";
                default: return "Local Disk";
            }
        }

        /// <summary>The path as it is shown: without the long-path prefix (\\?\ or \\?\UNC\).</summary>
        public static string ToIoPath(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            if (path.StartsWith(LongUncPrefix, StringComparison.OrdinalIgnoreCase))
                return @"\\" + path.Substring(LongUncPrefix.Length);
            if (path.StartsWith(LongPathPrefix, StringComparison.Ordinal))
                return path.Substring(LongPathPrefix.Length);
            return path;
        }

        /// <summary>The file's owner account ("DOMAIN\user"), or "" when it cannot be read.</summary>
        public static string GetOwner(this ZlpFileInfo file)
        {
            try
            {
                return File.GetAccessControl(file.FullName).GetOwner(typeof(NTAccount))?.Value ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>The owner and every account with full control of the file, joined by "; " ("" when they cannot be read).</summary>
        public static string GetOwners(this ZlpFileInfo file)
        {
            try
            {
                var security = File.GetAccessControl(file.FullName);
                var owners = new[] { security.GetOwner(typeof(NTAccount))?.Value }
                    .Concat(security.GetAccessRules(true, true, typeof(NTAccount)).OfType<FileSystemAccessRule>()
                        .Where(r => r.AccessControlType == AccessControlType.Allow && (r.FileSystemRights & FileSystemRights.FullControl) == FileSystemRights.FullControl)
                        .Select(r => r.IdentityReference.Value))
                    .Where(o => !string.IsNullOrEmpty(o))
                    .Distinct(StringComparer.OrdinalIgnoreCase);
                return string.Join("; ", owners);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
