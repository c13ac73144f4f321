namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>A member of a Slack workspace.</summary>
    public class SlackUser : SKPeopleOrGroupInfo
    {
        public string Id { get; set; }
        public string RealName { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsOwner { get; set; }
        public bool IsPrimaryOwner { get; set; }
        public bool IsBot { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>The token this user signed in with (the admin user of a connection).</summary>
        public string AccessToken { get; set; }
        /// <summary>The names and email the member set in Slack.</summary>
        public Profile Profile { get; set; }
    }
}
