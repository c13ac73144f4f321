namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// Constant values of a site-object migration.
    /// </summary>
    public static class SKMigrationConstant
    {
    }
}
