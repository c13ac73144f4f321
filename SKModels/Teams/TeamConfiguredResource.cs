using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>A source team (or Slack workspace/channel) as configured to become a team.</summary>
    public class TeamConfiguredResource
    {
        /// <summary>The source team's id.</summary>
        public string Id { get; set; }
        public string TeamName { get; set; }
        /// <summary>The destination team's name; an existing team of that name is reused.</summary>
        public string DestinationName { get; set; }
        public string Description { get; set; }
        public KindOfTeam KindOfTeam { get; set; }
        public string TeamGroupAliasName { get; set; }
        public string TeamTemplate { get; set; }
        public bool CanMigrate { get; set; }
        public List<ChannelConfiguredResource> Channels { get; set; }
        /// <summary>The signed-in user's standing in the source team (owner, or owner added for the migration).</summary>
        public CurrentUserAddingInfo UserInfo { get; set; }
        // A scheduled team's message options, saved with it by the scheduled settings screen: the
        // "migrated from" line, and incremental runs (messages after MigrationStartDate, or of the last NoOfDays days).
        public bool CanShowMigratedFromMsg { get; set; }
        public bool IsIncrementalLoadEnabled { get; set; }
        public System.DateTime MigrationStartDate { get; set; }
        public int NoOfDays { get; set; }
    }
}
