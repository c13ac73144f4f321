namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>
    /// Reads a SharePoint site's content (webs, lists, items, fields) for the explorers and dialogs,
    /// through the connection it was made with.
    /// </summary>
    public interface ISPDataProvider
    {
        /// <summary>The site the provider reads.</summary>
        string SiteUrl { get; }
    }
}
