using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Teams;

namespace Cyrenex.SPMigrator.Teams.Contracts
{
    /// <summary>Copies teams, or channels of one team, with their conversations into another tenant or team.</summary>
    public interface ITeamsToTeamsImporter : IDisposable
    {
        Task StartTeamsToTeamsMigration(List<TeamConfiguredResource> teams, MicrosoftConnection source, MicrosoftConnection destination);
        Task StartChannelsMigration(List<ChannelConfiguredResource> channels, string sourceTeamId, string sourceSiteUrl, string destTeamId, string destSiteUrl);
    }
}
