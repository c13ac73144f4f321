namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>A person of the Alfresco repository.</summary>
    public class AlfrescoPerson
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }
}
