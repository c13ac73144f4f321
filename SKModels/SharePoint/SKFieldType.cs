namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A column type a site offers.
    /// </summary>
    public class SKFieldType
    {
    }
}
