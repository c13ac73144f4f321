namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A calculated column: the kind of value its formula gives.
    /// </summary>
    public class SKFieldCalculated : SKField
    {
        public FieldTypeKind OutputDataType { get; set; }
    }
}
