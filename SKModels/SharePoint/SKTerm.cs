using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A term of a term set, with the terms under it (null when it has none).
    /// </summary>
    public class SKTerm
    {
        public Guid Id { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        /// <summary>The term's description in each language (LCID).</summary>
        public Dictionary<int, string> DescriptionByLanguage { get; set; }
        /// <summary>The name of the term set the term belongs to.</summary>
        public string TermSet { get; set; }
        public ConcurrentBag<SKTerm> Terms { get; set; }
    }
}
