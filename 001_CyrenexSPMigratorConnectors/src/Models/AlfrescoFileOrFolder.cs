namespace Cyrenex.SPMigrator.Connectors.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// AlfrescoFileOrFolder
    /// </summary>
    /// <seealso cref="Cyrenex.SPMigrator.Connectors.Models.SCFileOrFolderBase" />
    public class AlfrescoFileOrFolder : SCFileOrFolderBase
    {
        /// <summary>
        /// The aspects
        /// </summary>
        public List<SCContentType> Aspects= new List<SCContentType>();
        
    }
}
