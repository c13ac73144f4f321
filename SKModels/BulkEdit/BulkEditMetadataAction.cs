namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>What the bulk edit screen does with the picked items: set values, import them from a sheet or export them to one.</summary>
    public enum BulkEditMetadataAction
    {
        Update,
        Import,
        Export
    }
}
