namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A managed path of the destination farm or tenant ("sites", "teams" ...) under which a copied
    /// site collection is created; the site copy options offer them by their path.
    /// </summary>
    public class SiteCollectionPath
    {
        public string Path { get; set; }

        public override string ToString() => Path;
    }
}
