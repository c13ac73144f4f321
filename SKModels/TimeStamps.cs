namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Which date of an item a migration's date-range filter tests. Others tests Modified.
    /// </summary>
    public enum TimeStamps
    {
        Created,
        Modified,
        Others
    }
}
