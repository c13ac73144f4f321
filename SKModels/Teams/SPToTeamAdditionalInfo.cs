namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>
    /// What a scheduled SharePoint to Teams job keeps beside its migration config (as JSON in the
    /// scheduled item): the team, whether the wizard created it, the destination folder's URL and
    /// what the review step showed.
    /// </summary>
    public class SPToTeamAdditionalInfo
    {
        public string TeamId { get; set; }
        public bool IsNewTeam { get; set; }
        public string DestinationUrl { get; set; }
        public string ChannelName { get; set; }
        public string ReviewHeader { get; set; }
    }
}
