using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;

namespace Cyrenex.SPMigrator.Teams.Contracts
{
    /// <summary>Reads a tenant's groups, teams, channels and users through Graph.</summary>
    public interface ITeamsDataProvider : IDisposable
    {
        Task<List<SKTenantGroup>> GetGroups(MicrosoftConnection connection, bool onlyTeams = true);
        /// <summary>The team's channels; with isDefaultWeb, each one's Url is its files folder's address in the team site.</summary>
        Task<List<SKChannel>> GetChannels(MicrosoftConnection connection, string teamId, bool isDefaultWeb = false);
        Task<SKChannel> GetChannelById(MicrosoftConnection connection, string teamId, string channelId, bool isDefaultWeb = false);
        /// <summary>The tenant's users whose name, sign-in name or mail holds searchText, as mapping rows (Name, LoginName = sign-in name, Email, Type "User").</summary>
        Task<List<SKPeopleOrGroupInfo>> SearchUsers(MicrosoftConnection connection, string searchText);
        Task AddOwnerIfNotExists(MicrosoftConnection connection, string teamId, string userId);
        Task<string> GetSiteUrl(MicrosoftConnection connection, string teamId);
        /// <summary>The team named name (made, with its group, when the tenant has none): its id and whether it was made now.</summary>
        Task<(string Id, bool IsNew)> CreateTeam(MicrosoftConnection connection, string name, string description, KindOfTeam kind);
        Task<SKTeamsUser> GetCurrentUser(MicrosoftConnection connection);
        Task<Dictionary<string, CurrentUserAddingInfo>> AddCurrentUserToSelectedTeams(MicrosoftConnection connection, List<string> teamIds);
    }
}
