namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>A team-side object (team, channel) as Microsoft Graph gives it.</summary>
    public class TeamsResource
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        /// <summary>For a channel, the address of its folder in the team site's library.</summary>
        public string Url { get; set; }
    }
}
