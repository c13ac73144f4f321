namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>
    /// A user of the source SharePoint site offered on the users step of the SharePoint to Teams
    /// wizard: when selected, the user joins the team, as an owner or as a member.
    /// </summary>
    public class TeamUserItem
    {
        public string Name { get; set; }
        public string LoginName { get; set; }
        public string Email { get; set; }
        public bool IsSelected { get; set; }
        public bool IsOwner { get; set; }
    }
}
