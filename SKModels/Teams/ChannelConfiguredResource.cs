namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>A source channel (Teams or Slack) as configured for migration into a team.</summary>
    public class ChannelConfiguredResource
    {
        /// <summary>The source channel's id.</summary>
        public string id { get; set; }
        public string ChannelName { get; set; }
        public string DestinationName { get; set; }
        public string Description { get; set; }
        public KindOfChannel KindOfChannel { get; set; }
        public bool CanMigrate { get; set; }
        public bool CanMigrateFiles { get; set; }
        public bool CanMigrateConversations { get; set; }
        public ConversationsMigrateAs ConversationsMigrateAs { get; set; }
        public bool CanMergeNestedFolder { get; set; }
        public bool IsKindOfChannelChanged { get; set; }
        /// <summary>The Slack member a private channel is read as (its stored sign-in).</summary>
        public Slack.SlackAuthUser SlackChannelUserData { get; set; }
        // The wizard's global settings, carried with each channel as with a team (TeamConfiguredResource).
        public bool CanShowMigratedFromMsg { get; set; }
        public bool IsIncrementalLoadEnabled { get; set; }
        public System.DateTime MigrationStartDate { get; set; }
        public int NoOfDays { get; set; }
        public bool CanAddNonExistingMembers { get; set; }
    }
}
