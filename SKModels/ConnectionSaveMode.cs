namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// What happened to a saved connection: added (Add, Create, Save), changed (Edit, Update) or
    /// removed (Delete).
    /// </summary>
    public enum ConnectionSaveMode
    {
        Add,
        Create,
        Save,
        Edit,
        Update,
        Delete
    }
}
