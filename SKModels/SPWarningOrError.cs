namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Issue a SharePoint pre-migration inventory flags on an object; Default means none.
    /// </summary>
    public enum SPWarningOrError
    {
        Default,
        OverlappingSites,
        MIMMappingNotFound,
        TooManyWorkflow,
        UnsupportedFeature
    }
}
