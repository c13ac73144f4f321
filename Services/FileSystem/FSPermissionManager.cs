using System;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace Cyrenex.SPMigrator.Services.FileSystem
{
    /// <summary>
    /// Names the rights of a file system access rule, broadest first: full control covers modify,
    /// modify covers read and execute and write, read and execute covers read.
    /// </summary>
    public class FSPermissionManager : IFSPermissionManager
    {
        public string GetPermissionsInventory(FileSystemAccessRule rule)
        {
            if (rule == null)
                return string.Empty;
            var rights = rule.FileSystemRights;
            var names = new List<string>();
            if ((rights & FileSystemRights.FullControl) == FileSystemRights.FullControl)
                names.Add("Full Control");
            else if ((rights & FileSystemRights.Modify) == FileSystemRights.Modify)
                names.Add("Modify");
            else
            {
                if ((rights & FileSystemRights.ReadAndExecute) == FileSystemRights.ReadAndExecute)
                    names.Add("Read & Execute");
                else if ((rights & FileSystemRights.Read) == FileSystemRights.Read)
                    names.Add("Read");
                if ((rights & FileSystemRights.Write) == FileSystemRights.Write)
                    names.Add("Write");
            }
            return string.Join(", ", names);
        }

        public void Dispose()
        {
        }
    }
}
