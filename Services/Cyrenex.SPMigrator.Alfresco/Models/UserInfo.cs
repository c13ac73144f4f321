namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>The user who created or modified a node.</summary>
    public class UserInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
    }
}
