using System;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A SharePoint column (of a list or a site).
    /// </summary>
    public class SKField
    {
        public Guid Id { get; set; }
        public string InternalName { get; set; }
        public string DisplayName { get; set; }
        public string FieldTypeAsString { get; set; }
        public bool Hidden { get; set; }
    }
}
