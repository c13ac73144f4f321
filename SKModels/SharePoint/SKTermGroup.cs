using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A term group of a term store, with its term sets.
    /// </summary>
    public class SKTermGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<SKTermSet> TermSets { get; set; }
    }
}
