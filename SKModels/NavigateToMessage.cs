namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Asks the tab hosts to show a page: Settings (and Home) bring back their first tab, the home page.
    /// </summary>
    public class NavigateToMessage
    {
        public NavigateTo NavigateTo { get; set; }
    }
}
