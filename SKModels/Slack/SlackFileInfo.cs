namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>A file shared in Slack.</summary>
    public class SlackFileInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string User { get; set; }
        /// <summary>
        /// A long, so sizes past int's range fit; it is 0 until set.
        /// </summary>
        public long Size { get; set; }
        public string UrlPrivate { get; set; }
    }
}
