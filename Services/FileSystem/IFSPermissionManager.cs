using System;
using System.Security.AccessControl;

namespace Cyrenex.SPMigrator.Services.FileSystem
{
    /// <summary>Describes file system access rules for the inventory of a file-system import.</summary>
    public interface IFSPermissionManager : IDisposable
    {
        /// <summary>The rights a rule grants or denies, as inventory text (empty when it names none the inventory lists).</summary>
        string GetPermissionsInventory(FileSystemAccessRule rule);
    }
}
