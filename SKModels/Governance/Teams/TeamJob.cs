namespace Cyrenex.SPMigrator.SKModels.Governance.Teams
{
    /// <summary>A data-collection job of a team (TeamId: the team's group id).</summary>
    public class TeamJob
    {
        public string TeamId { get; set; }
    }
}
