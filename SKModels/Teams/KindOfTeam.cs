namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>Privacy of a team, or SharePoint for a plain site shown among the teams.</summary>
    public enum KindOfTeam
    {
        Public,
        Private,
        SharePoint
    }
}
