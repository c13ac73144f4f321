namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>The platforms a workflow's PlatformType names.</summary>
    public static class WorkflowPlatformType
    {
        public const string SharePoint2010 = "SharePoint 2010";
        /// <summary>A SharePoint 2013 workflow (made with SharePoint Designer); SharePoint 2010 sites cannot run it.</summary>
        public const string SharePoint2013Designer = "SharePoint 2013";
    }
}
