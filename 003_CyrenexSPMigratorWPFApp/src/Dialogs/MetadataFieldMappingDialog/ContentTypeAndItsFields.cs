using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.MetadataFieldMappingDialog
{
    /// <summary>A content type and the bulk metadata edits of its columns; saved as SKModels.Mapping.SKContentTypeAndItsFields.</summary>
    public class ContentTypeAndItsFields
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<MetaDataPropertiesColumnMapping> Fields { get; set; }
    }
}
