namespace Cyrenex.SPMigrator.WPF.App.Core
{
    /// <summary>
    /// Page sizes a paged job list offers; each value is the number of rows a page holds, so the
    /// screens cast it straight into GridSettings.ItemsPerPage.
    /// </summary>
    public enum ItemsPerPage
    {
        Ten = 10,
        TwentyFive = 25,
        Fifty = 50,
        Hundred = 100
    }
}
