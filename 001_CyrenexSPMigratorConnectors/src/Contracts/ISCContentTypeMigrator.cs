namespace Cyrenex.SPMigrator.Connectors.Contracts
{
    /// <summary>
    /// Migrating content types from Source Content to SharePoint
    /// </summary>
    public interface ISCContentTypeMigrator
    {
    }
}
