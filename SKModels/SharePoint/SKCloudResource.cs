using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// An import from a cloud source, with the source folders it carries.
    /// </summary>
    public class SKCloudResource : SKImportToSpResource
    {
        public List<SKFileSystemTree> Folders { get; set; }
    }
}
