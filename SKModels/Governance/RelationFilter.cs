using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Office365API;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// Filters on related objects (e.g. the lists of a site) that a stored view filter carries.
    /// </summary>
    public class RelationFilter
    {
        public SPItemType SPItemType { get; set; }
        public List<ViewFilter> ViewFilters { get; set; }
    }
}
