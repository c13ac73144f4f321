namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// What a person column lets users pick.
    /// </summary>
    public enum FieldUserSelectionMode
    {
    }
}
