namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A package the licence server sells: its id, as a licence lists it, and the module it unlocks.
    /// </summary>
    public class LicensePackage
    {
        public string Id { get; set; }

        public MigrationModule Module { get; set; }
    }
}
