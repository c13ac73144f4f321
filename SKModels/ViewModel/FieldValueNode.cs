namespace Cyrenex.SPMigrator.SKModels.ViewModel
{
    /// <summary>
    /// One value offered for a column (a choice, a lookup item, a term): the id of the item or
    /// term it stands for and the text shown and sent for it.
    /// </summary>
    public class FieldValueNode
    {
        public string Id { get; set; }
        public string CustomValue { get; set; }
    }
}
