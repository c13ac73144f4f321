namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>
    /// Which connection picker of a screen a connection belongs to (the source or destination side
    /// of a migration, an export, the CAML query builder ...), so that a connection made from one
    /// picker is selected in that picker only.
    /// </summary>
    public enum ConnectionLocator
    {
        Source,
        Target,
        Destination,
        SourceConnections,
        DestinationConnections,
        DestinationExplorer,
        ExportSource,
        AzureDestination,
        ConnectionFolder,
        CAMLQueryBuilder
    }
}
