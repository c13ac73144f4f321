namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>
    /// A Slack user's own stored sign-in: the user it belongs to (UserId) and the token that user
    /// signed in with. It stands in for the connection's admin user when a migration acts as that user.
    /// </summary>
    public class SlackAuthUser : SlackUser
    {
        public string UserId { get; set; }
    }
}
