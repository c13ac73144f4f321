using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Base type of a SharePoint list. GenericList (the default) is every list that is not a document library;
    /// the descriptions name the type in messages.
    /// </summary>
    public enum BaseType
    {
        [Description("List")]
        GenericList,
        [Description("Document Library")]
        DocumentLibrary,
        LIST = GenericList,
        DOCUMENT_LIBRARY = DocumentLibrary
    }
}
