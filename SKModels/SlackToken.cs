namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>The shared Slack token the licensed web API hands out, with the organisation it is for.</summary>
    public class SlackToken
    {
        public string Token { get; set; }
        public string OrganizationID { get; set; }
    }
}
