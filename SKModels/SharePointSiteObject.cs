namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Kind of SharePoint object a report row stands for.
    /// DocFile names the same file row that the content migrator creates as File, so it is the same value.
    /// </summary>
    public enum SharePointSiteObject
    {
        Content,
        File,
        DocFile = File,
        Folder,
        Library,
        List,
        ListAndLibrary,
        ListColumnMapping,
        ListSiteColumn,
        Site,
        Web,
        SharePointFolder,
        ListAttachment,
        SharePointView
    }
}
