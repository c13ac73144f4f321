using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.FileSystem
{
    /// <summary>
    /// Reads the local accounts of this machine, or those of the domain it belongs to, through the
    /// account store. A machine outside a domain (or a system without the account store) has none
    /// to give: the list is empty.
    /// </summary>
    public class FSPrincipalManager : IFSPrincipalManager
    {
        public List<FSUserOrGroupInfo> GetUsersInFSUserOrGroupInfo(bool isDomain) => ReadWhereSupported(isDomain, false);

        public List<FSUserOrGroupInfo> GetGroupsInFSUserOrGroupInfo(bool isDomain) => ReadWhereSupported(isDomain, true);

        // No lambda or field here names an account-store type, so this class loads where that
        // assembly is missing (Mono); calling Read there fails to load it, and the list is empty.
        private static List<FSUserOrGroupInfo> ReadWhereSupported(bool isDomain, bool isGroup)
        {
            try
            {
                return Read(isDomain, isGroup);
            }
            catch (System.IO.FileNotFoundException)
            {
                return new List<FSUserOrGroupInfo>();
            }
        }

        private static List<FSUserOrGroupInfo> Read(bool isDomain, bool isGroup)
        {
            try
            {
                using (var context = new PrincipalContext(isDomain ? ContextType.Domain : ContextType.Machine))
                using (var searcher = new PrincipalSearcher(isGroup ? (Principal)new GroupPrincipal(context) : new UserPrincipal(context)))
                {
                    string prefix = isDomain ? context.Name : Environment.MachineName;
                    var found = new List<FSUserOrGroupInfo>();
                    foreach (Principal p in searcher.FindAll())
                        found.Add(new FSUserOrGroupInfo
                    {
                        LoginName = $"{prefix}\\{p.SamAccountName}",
                        DisplayName = string.IsNullOrEmpty(p.DisplayName) ? p.SamAccountName : p.DisplayName,
                        Email = (p as UserPrincipal)?.EmailAddress,
                        Sid = p.Sid?.Value,
                        IsGroup = isGroup,
                        IsDomain = isDomain
                    });
                    return found;
                }
            }
            catch (Exception ex) when (ex is PrincipalServerDownException || ex is PrincipalOperationException
                                       || ex is PlatformNotSupportedException || ex is NotImplementedException
                                       || ex is System.Runtime.InteropServices.COMException || ex is TypeLoadException)
            {
                return new List<FSUserOrGroupInfo>();
            }
        }

        public void Dispose()
        {
        }
    }
}
