using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A term set of a term group: its settings and its top-level terms.
    /// </summary>
    public class SKTermSet
    {
        public Guid Id { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        /// <summary>The name of the term group the set belongs to.</summary>
        public string TermGroup { get; set; }
        public bool IsAvailableForTagging { get; set; }
        public bool IsOpenforTermCreation { get; set; }
        public List<string> StakeHolders { get; set; }
        public string Contact { get; set; }
        public string CustomSortOrder { get; set; }
        public Dictionary<string, string> CustomProperties { get; set; }
        /// <summary>"Open" or "Closed": whether users may add terms.</summary>
        public string TermSetType { get; set; }
        /// <summary>The set's name in each language (LCID).</summary>
        public Dictionary<int, string> NameByLanguage { get; set; }
        public ConcurrentBag<SKTerm> Terms { get; set; }
    }
}
