namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// Validation formula and message of a column.
    /// </summary>
    public class SKFieldValidationInfo
    {
        public string Formula { get; set; }
        public string Message { get; set; }
    }
}
