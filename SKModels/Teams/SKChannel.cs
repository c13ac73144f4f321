namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>A channel of a team.</summary>
    public class SKChannel : TeamsResource
    {
        public string TeamId { get; set; }
        public KindOfChannel KindOfChannel { get; set; }
        /// <summary>The channel's folder name in the team site's document library.</summary>
        public string FolderName { get; set; }
        /// <summary>The Slack member a private channel is migrated as (its stored sign-in), if any.</summary>
        public Slack.SlackAuthUser SlackUser { get; set; }
        /// <summary>SharePoint when the channel's files live in a site of their own (a private or shared channel), else Public.</summary>
        public KindOfTeam KindOfTeam { get; set; }
    }
}
