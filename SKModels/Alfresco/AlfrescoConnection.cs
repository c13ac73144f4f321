namespace Cyrenex.SPMigrator.SKModels.Alfresco
{
    /// <summary>
    /// A connection to an Alfresco repository.
    /// </summary>
    public class AlfrescoConnection
    {
        /// <summary>Address of the Alfresco site.</summary>
        public string SiteUrl { get; set; }
    }
}
