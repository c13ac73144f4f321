namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Unit a size is shown or filtered in.
    /// </summary>
    public enum SizeMetric
    {
        KB,
        MB,
        GB
    }
}
