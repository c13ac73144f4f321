using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// A web as the web reports show it: its description, how deep it sits, and its totals
    /// (lists, libraries, items, files and their size, the sub webs below its direct children).
    /// </summary>
    public class SPWebProperties : SMWeb
    {
        public string Description { get; set; }
        /// <summary>Levels below the site collection's root web (0 for the root web).</summary>
        public int DepthCount { get; set; }
        public int ListsCount { get; set; }
        public int LibraryCount { get; set; }
        public int ItemsCount { get; set; }
        public int TotalFileCount { get; set; }
        /// <summary>Bytes held by its libraries.</summary>
        public long TotalSize { get; set; }
        /// <summary>Webs below it that are not its direct children.</summary>
        public int IndirectWebsCount { get; set; }
    }
}
