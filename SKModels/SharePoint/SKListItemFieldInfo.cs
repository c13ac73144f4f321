namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A value to write into one column of a list item.
    /// </summary>
    public class SKListItemFieldInfo
    {
        public SKListItemFieldInfo()
        {
        }

        public SKListItemFieldInfo(string name, string fieldType, string fieldTypeAsString, string value)
        {
            Name = name;
            FieldType = fieldType;
            FieldTypeAsString = fieldTypeAsString;
            Value = value;
        }

        /// <summary>Internal name of the column.</summary>
        public string Name { get; set; }
        public string FieldType { get; set; }
        public string FieldTypeAsString { get; set; }
        public string Value { get; set; }
    }
}
