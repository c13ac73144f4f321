namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>The page a NavigateToMessage asks a tab host to show.</summary>
    public enum NavigateTo
    {
        Home,
        Settings
    }
}
