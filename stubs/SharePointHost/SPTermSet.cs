// Stand-in for a term set of the SharePoint term store: its settings and its top-level terms.
using System;
using System.Collections.Generic;

namespace SharePointHost
{
    /// <summary>
    /// Holds a term set's settings and its top-level terms; AddTerm appends a new term that points
    /// back to this set.
    /// </summary>
    public class SPTermSet
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Description { get; set; }
        public string Contact { get; set; }
        public bool IsAvailableForTagging { get; set; } = true;
        public bool IsOpenForTermCreation { get; set; }
        public string CustomSortOrder { get; set; }
        public List<string> Stakeholders { get; } = new List<string>();
        public Dictionary<string, string> CustomProperties { get; } = new Dictionary<string, string>();
        public SPTermGroup Group { get; set; }
        public List<SPTerm> Terms { get; } = new List<SPTerm>();

        public SPTerm AddTerm(string name, string description = null)
        {
            var term = new SPTerm { Name = name, Description = description, TermSet = this };
            Terms.Add(term);
            return term;
        }
    }
}
