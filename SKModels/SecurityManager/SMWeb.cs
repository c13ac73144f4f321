namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>A web (site or sub site) of a site collection as the Security Manager and the web reports list it.</summary>
    public class SMWeb : SMResource
    {
        public string WebTitle { get; set; }
        public string SiteCollectionUrl { get; set; }
        public bool HasUniqueRoleAssignments { get; set; }
    }
}
