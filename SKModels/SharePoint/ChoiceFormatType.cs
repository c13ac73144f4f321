namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// How a choice column is edited.
    /// </summary>
    public enum ChoiceFormatType
    {
    }
}
