namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// How a filter joins the one before it. None marks the first filter of a set.
    /// AND and And name the same value.
    /// </summary>
    public enum LogicalOperator
    {
        None,
        And,
        AND = And,
        Or
    }
}
