namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// The step a permission read is made for; only Migrate raises a permission error tag.
    /// </summary>
    public enum ActionType
    {
        Migrate,
        MigrateFile,
        File,
        Group
    }
}
