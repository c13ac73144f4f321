using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Teams;

namespace Cyrenex.SPMigrator.Teams.Contracts
{
    /// <summary>Adds the users chosen for a team (the SharePoint to Teams users step) to it through Graph.</summary>
    public interface ISKTenantGroupMigrator : IDisposable
    {
        /// <summary>
        /// Adds each selected user the tenant knows (by mail or sign-in name) to the team, as owner
        /// or member, unless already there; returns the users the tenant does not know.
        /// </summary>
        Task<List<TeamUserItem>> MigrateUsers(MicrosoftConnection connection, string teamId, List<TeamUserItem> users);
    }
}
