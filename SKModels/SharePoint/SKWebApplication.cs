namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>A web application of a SharePoint farm (the server that holds site collections).</summary>
    public class SKWebApplication
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
