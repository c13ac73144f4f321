namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>One permission entry: the authority (a user id or GROUP_name) and the role it has.</summary>
    public class PermissionElement
    {
        public string AuthorityId { get; set; }
        public string Name { get; set; }
    }
}
