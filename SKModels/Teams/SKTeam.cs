namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>The existing team the Slack content and private channel wizards migrate into.</summary>
    public class SKTeam : SKTenantGroup
    {
    }
}
