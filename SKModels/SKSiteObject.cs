namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A site-level object an explorer lists (a user, a group, a permission level, a workflow):
    /// SPSiteObject tells which kind it is, so a mixed selection can be handled by its kind.
    /// </summary>
    public class SKSiteObject
    {
        public SharePointSiteObject SPSiteObject { get; set; }
    }
}
