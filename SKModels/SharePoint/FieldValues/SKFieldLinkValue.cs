namespace Cyrenex.SPMigrator.SKModels.SharePoint.FieldValues
{
    /// <summary>
    /// A column a calculated or computed column refers to.
    /// </summary>
    public class SKFieldLinkValue
    {
    }
}
