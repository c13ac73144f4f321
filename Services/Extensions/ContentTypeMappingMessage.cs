using System;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>
    /// The content type mapping dialog's answer to the screen named by ViewModelId: each source
    /// content type with the destination content type it maps to.
    /// </summary>
    public class ContentTypeMappingMessage : MessageBase
    {
        public ContentTypeMappingMessage()
        {
        }

        public ContentTypeMappingMessage(Guid viewModelId, XmlDictionary<SKContentTypeBase, SKContentTypeBase> contentTypeMapping)
        {
            ViewModelId = viewModelId;
            ContentTypeMapping = contentTypeMapping;
        }

        public XmlDictionary<SKContentTypeBase, SKContentTypeBase> ContentTypeMapping { get; set; }
    }
}
