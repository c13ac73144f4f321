namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>A SharePoint user of a site collection.</summary>
    public class SMUser : SMPrincipal
    {
        public string Title { get; set; }
        /// <summary>A guest from another tenant (its login name holds "#ext#").</summary>
        public bool IsExternal { get; set; }
    }
}
