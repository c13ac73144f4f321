using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Cyrenex.SPMigrator.Services.FileSystem
{
    /// <summary>
    /// Reads the access rules (ACL) of a file or folder on the file system, and tells whether the
    /// current user is granted a right on a file.
    /// </summary>
    public class FileOrFolderPermission
    {
        /// <summary>The file's explicit and inherited access rules, by account.</summary>
        public AuthorizationRuleCollection GetAuthRuleCollection(FileInfo fileInfo)
        {
            return fileInfo.GetAccessControl().GetAccessRules(true, true, typeof(NTAccount));
        }

        /// <summary>The folder's explicit and inherited access rules, by account.</summary>
        public AuthorizationRuleCollection GetRules(DirectoryInfo directory)
        {
            return directory.GetAccessControl().GetAccessRules(true, true, typeof(NTAccount));
        }

        /// <summary>
        /// True when a rule of the current user or one of its groups allows the right and none
        /// denies it. Where the system keeps no access rules (no ACL support), the file is taken
        /// as readable when it can be opened for reading.
        /// </summary>
        public bool HasAccess(FileInfo fileInfo, FileSystemRights right)
        {
            AuthorizationRuleCollection rules;
            try
            {
                rules = fileInfo.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
            }
            catch (Exception ex) when (ex is PlatformNotSupportedException || ex is NotImplementedException)
            {
                try { using (fileInfo.OpenRead()) return true; }
                catch (UnauthorizedAccessException) { return false; }
            }
            var identity = WindowsIdentity.GetCurrent();
            var sids = identity.Groups.Select(g => g.Value).Concat(new[] { identity.User?.Value }).Where(s => s != null).ToList();
            bool allowed = false;
            foreach (FileSystemAccessRule rule in rules)
            {
                if (!sids.Contains(rule.IdentityReference.Value) || (rule.FileSystemRights & right) != right) continue;
                if (rule.AccessControlType == AccessControlType.Deny) return false;
                allowed = true;
            }
            return allowed;
        }
    }
}
