namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>The weight of a pre-migration check finding on an item.</summary>
    public enum PreCheckItemPriority
    {
        Low,
        NotSupported
    }
}
