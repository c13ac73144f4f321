namespace Cyrenex.SPMigrator.SKModels.SharePoint.FieldValues
{
    /// <summary>
    /// A choice of a choice column, with the question it jumps to.
    /// </summary>
    public class SKChoiceValue
    {
    }
}
