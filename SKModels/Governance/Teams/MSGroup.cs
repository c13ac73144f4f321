namespace Cyrenex.SPMigrator.SKModels.Governance.Teams
{
    /// <summary>A Microsoft 365 group (a team) as governance lists them for data-collection jobs.</summary>
    public class MSGroup
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }
    }
}
