namespace Cyrenex.SPMigrator.SKModels.Mapping
{
    /// <summary>One saved row of a content type mapping: a source content type and the destination one it maps to (null: unmapped).</summary>
    public class ContentTypeMapping
    {
        public VMContentType SourceContentType { get; set; }
        public VMContentType TargetContentType { get; set; }
    }
}
