using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// What an import into SharePoint works on: the destination list with its columns and content types,
    /// the template and the copy options.
    /// </summary>
    public class SKImportToSpResource
    {
        public SKListOrLibrary DestList { get; set; }
        public List<SKField> DestListFields { get; set; }
        public List<SKContentType> DestListContentTypes { get; set; }
        public ContentMigrationTemplateMessage MigrationTemplate { get; set; }
        public ImportCopyOptionsMessage ImportOptions { get; set; }
        /// <summary>Items already in the destination list, as the list service returned them.</summary>
        public object DestLibraryItems { get; set; }
        /// <summary>The destination list's values keyed by column, for building item metadata.</summary>
        public object DestListExpando { get; set; }
        /// <summary>The reader of the source's metadata.</summary>
        public object Fscrawler { get; set; }
    }
}
