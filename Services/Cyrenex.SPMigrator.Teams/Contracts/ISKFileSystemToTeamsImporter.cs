using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Teams;

namespace Cyrenex.SPMigrator.Teams.Contracts
{
    /// <summary>Moves local folders into teams: each configured folder becomes a channel and its files go into the channel's folder.</summary>
    public interface ISKFileSystemToTeamsImporter : IDisposable
    {
        /// <summary>
        /// Teams and channels marked CanMigrate; a team's Id and each channel's id are the local
        /// folders they are made from.
        /// </summary>
        Task StartFileSystemToTeamsMigration(List<TeamConfiguredResource> teams, MicrosoftConnection connection);
    }
}
