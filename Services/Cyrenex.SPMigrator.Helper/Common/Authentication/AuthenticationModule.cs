namespace Cyrenex.SPMigrator.Helper.Common.Authentication
{
    /// <summary>
    /// The app registration a Microsoft sign-in is made through. The SharePoint migrator app is also
    /// the program's own sign-in (SKMigratorApp) and the one browser and app-only (ClientCredentials)
    /// sign-ins use; Teams and education tenants have their own apps, and AD/AAD is the directory app
    /// the Slack user tokens were granted through.
    /// </summary>
    public enum AuthenticationModule
    {
        SharePointMigrator,
        SKMigratorApp,
        ClientCredentials,
        TeamsMigrator,
        EducationTeams,
        AD,
        AAD
    }
}
