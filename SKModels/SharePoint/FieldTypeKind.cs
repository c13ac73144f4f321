namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// Kind of a SharePoint column. The kinds SharePoint itself numbers keep its numbers; the others
    /// (columns SharePoint reports as a type name only) follow. Invalid is given to kinds with no kind of their own.
    /// </summary>
    public enum FieldTypeKind
    {
        Invalid = 0,
        Integer = 1,
        Text = 2,
        Note = 3,
        DateTime = 4,
        Choice = 6,
        Lookup = 7,
        Boolean = 8,
        Number = 9,
        Currency = 10,
        URL = 11,
        Computed = 12,
        Guid = 14,
        GridChoice = 16,
        Calculated = 17,
        User = 20,
        PageSeparator = 26,
        BusinessData = 100,
        Decimal,
        TargetTo,
        Taxonomy,
        PublishingLink,
        PublishingRichMedia
    }
}
