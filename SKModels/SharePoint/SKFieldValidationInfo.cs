namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// Validation formula and message of a column.
    /// </summary>
    public class SKFieldValidationInfo
    {
    }
}
