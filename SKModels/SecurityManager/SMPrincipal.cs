namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// A user or group of a site, as the people pickers offer it: its id in the site (0 when the
    /// site has not resolved it yet) and its name.
    /// </summary>
    public class SMPrincipal
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string LoginName { get; set; }
        public string Email { get; set; }
        public PrincipalType PrincipalType { get; set; }

        /// <summary>The site collection the principal was found in (a site user belongs to one).</summary>
        public string SiteCollectionUrl { get; set; }
    }
}
