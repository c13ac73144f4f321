using System;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A SharePoint feature shipped with the product (out of the box).
    /// </summary>
    public class OOBFeature
    {
        public Guid Id { get; set; }
        public bool IsHidden { get; set; }
        public FeatureScope Scope { get; set; }
    }
}
