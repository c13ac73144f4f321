using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.FileSystem
{
    /// <summary>Lists the accounts of the file system's machine or domain for a file-system import.</summary>
    public interface IFSPrincipalManager : IDisposable
    {
        /// <summary>The users of the domain (isDomain) or of this machine.</summary>
        List<FSUserOrGroupInfo> GetUsersInFSUserOrGroupInfo(bool isDomain);

        /// <summary>The groups of the domain (isDomain) or of this machine.</summary>
        List<FSUserOrGroupInfo> GetGroupsInFSUserOrGroupInfo(bool isDomain);
    }
}
