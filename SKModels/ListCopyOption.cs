namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Options of a list copy: whether one list is copied, and under which title and URL.
    /// </summary>
    public class ListCopyOption
    {
        public bool IsSingleList { get; set; }
        public string Title { get; set; }
        public string ListUrl { get; set; }
    }
}
