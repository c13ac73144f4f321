using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.Services.Contracts.SecurityManager
{
    /// <summary>Finds the users and groups a people picker offers for the text typed in it.</summary>
    public interface IPrincipalHelper : IDisposable
    {
        /// <summary>
        /// The users and groups of the sites (the connection's site when none is given) whose name,
        /// login or email contains the text, of the kinds principalType allows (User: users; a group
        /// kind: groups, and users with includeSiteUsers; SecurityGroup and All: both);
        /// with allowExternalEmails a typed email address no site knows is offered as an external user.
        /// </summary>
        Task<List<SMPrincipal>> SearchUserOrGroups(string searchText, Connection connection, List<string> siteUrls, PrincipalType principalType,
            bool allowExternalEmails, bool includeSiteUsers);
    }
}
