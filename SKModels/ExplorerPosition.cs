namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// The side of a screen an explorer stands on: the source side (Source = Left = SourceExplorer)
    /// or the destination side (Destination = Target = Right = DestinationExplorer). Each side's
    /// names are one value, so an explorer answers to whichever name a screen's messages use.
    /// </summary>
    public enum ExplorerPosition
    {
        Source,
        Left = Source,
        LEFT = Source,
        SourceExplorer = Source,
        Destination,
        Target = Destination,
        Right = Destination,
        RIGHT = Destination,
        DestinationExplorer = Destination
    }
}
