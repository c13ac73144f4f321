namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>The channel a migration created or found, in the team it belongs to.</summary>
    public class SKChannelMigrationInfo
    {
        public string TeamId { get; set; }
        public SKChannel Channel { get; set; }
        public bool IsNewChannel { get; set; }
        /// <summary>The Slack channel it is migrated from, and what of it is taken over.</summary>
        public Slack.SlackConversation Conversation { get; set; }
        public bool CanMigrateConversationsAsPosts { get; set; }
        public bool CanMigrateFiles { get; set; }
    }
}
