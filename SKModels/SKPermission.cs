namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>A permission level (role definition) of a site, and the target level it maps to.</summary>
    public class SKPermission : SKSiteObject
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>Name of the target permission level this one is granted as; empty keeps the name.</summary>
        public string MappedPermissionLevel { get; set; }
    }
}
