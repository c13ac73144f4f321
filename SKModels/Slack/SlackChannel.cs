namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>A Slack conversation: a channel, a private channel or a direct chat.</summary>
    public class SlackChannel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Purpose { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsIm { get; set; }
        public bool IsMpim { get; set; }
        public bool IsArchived { get; set; }
        public bool IsExternallyShared { get; set; }
        /// <summary>For a direct chat, the other user.</summary>
        public string User { get; set; }
        /// <summary>What the explorers show of the channel beside its name (its purpose as description).</summary>
        public SlackChannelMetaData MetaData => new SlackChannelMetaData { Description = Purpose };
    }
}
