// Stand-in for a term of the SharePoint term store, with the terms under it.
using System;
using System.Collections.Generic;

namespace SharePointHost
{
    public class SPTerm
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsAvailableForTagging { get; set; } = true;
        public SPTermSet TermSet { get; set; }
        public List<SPTerm> Terms { get; } = new List<SPTerm>();

        public SPTerm AddTerm(string name, string description = null)
        {
            var term = new SPTerm { Name = name, Description = description, TermSet = TermSet };
            Terms.Add(term);
            return term;
        }
    }
}
