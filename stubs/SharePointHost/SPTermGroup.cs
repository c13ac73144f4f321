// Stand-in for a term group of the SharePoint term store: a named folder of term sets.
using System;
using System.Collections.Generic;

namespace SharePointHost
{
    public class SPTermGroup
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Description { get; set; }
        public List<SPTermSet> TermSets { get; } = new List<SPTermSet>();

        public SPTermSet AddTermSet(string name, string description = null)
        {
            var set = new SPTermSet { Name = name, Description = description, Group = this };
            TermSets.Add(set);
            return set;
        }
    }
}
