namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>How the items of a list are filtered: by a date range of the old version mode, or by a CAML query.</summary>
    public enum AdvancedFilterType
    {
        OldVersionMode,
        CAMLQuery
    }
}
