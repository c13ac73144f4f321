namespace Cyrenex.SPMigrator.Helper.Common
{
    /// <summary>
    /// The add-property dialog's answer: the name of the property to add to the mapping grid of the
    /// screen named by ViewModelId.
    /// </summary>
    public class AddPropertyMessage : MessageBase
    {
        public string Property { get; set; }
    }
}
