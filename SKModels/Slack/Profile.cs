namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>A Slack member's profile: the names and email the member set.</summary>
    public class Profile
    {
        public string DisplayName { get; set; }
        public string RealName { get; set; }
        public string Email { get; set; }
    }
}
