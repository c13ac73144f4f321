namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A named property value of a source item.
    /// </summary>
    public class FieldValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
