using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;

namespace Cyrenex.SPMigrator.Teams.Helper
{
    /// <summary>What a Slack to Teams job needs: both connections and the options chosen.</summary>
    public class SlackMigrationInfo
    {
        public SlackConnection SlackConnection { get; set; }
        public MicrosoftConnection MicrosoftConnection { get; set; }
        public ImportCopyOptionsMessage ImportOptions { get; set; }
        public ContentMigrationTemplateMessage MigrationTemplate { get; set; }
        /// <summary>The whole workspace becomes one team (its channels the team's channels).</summary>
        public bool IsWorkSpaceAsTeam { get; set; }
        /// <summary>Each migrated post says who wrote it in Slack and when.</summary>
        public bool CanShowMigratedFromMsg { get; set; }
        /// <summary>Only messages newer than MigrationStartDate (or, with NoOfDays above 0, the last NoOfDays days).</summary>
        public bool IsIncrementalLoadEnabled { get; set; }
        public DateTime MigrationStartDate { get; set; }
        public int NoOfDays { get; set; }
        /// <summary>Slack members with no account of the same email in the tenant are reported and left out unless this is set.</summary>
        public bool CanAddNonExistingMembers { get; set; }
        /// <summary>The destination team of a channels job.</summary>
        public SKTenantGroup Team { get; set; }
        public List<SKChannelMigrationInfo> ChannelMigrationInfos { get; set; } = new List<SKChannelMigrationInfo>();
        /// <summary>The Slack members' stored sign-ins (from the licensed web API), to post as them.</summary>
        public List<SlackDBUser> SlackAuthUsers { get; set; }
        /// <summary>The Microsoft 365 users' stored sign-ins (from the licensed web API), to post as them.</summary>
        public List<M365DBUser> TeamAuthUsers { get; set; }
    }
}
