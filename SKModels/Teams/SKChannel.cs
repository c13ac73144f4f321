namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>A channel of a team.</summary>
    public class SKChannel : TeamsResource
    {
        public string TeamId { get; set; }
        public KindOfChannel KindOfChannel { get; set; }
        /// <summary>The channel's folder name in the team site's document library.</summary>
        public string FolderName { get; set; }
    }
}
