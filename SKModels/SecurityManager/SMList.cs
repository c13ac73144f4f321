namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>A list or library as a governance resource: Url is the list's root folder address.</summary>
    public class SMList : SMResource
    {
        public System.Guid WebId { get; set; }
        public System.Guid ListId { get; set; }
    }
}
