// Stand-in for the managed metadata (taxonomy) term store of a SharePoint farm or tenant: its
// term groups, each holding term sets that hold terms (and terms under terms).
using System;
using System.Collections.Generic;

namespace SharePointHost
{
    public class SPTermStore
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = "Managed Metadata Service";
        /// <summary>The language the labels are given in (LCID).</summary>
        public int DefaultLanguage { get; set; } = 1033;
        public List<SPTermGroup> Groups { get; } = new List<SPTermGroup>();

        public SPTermGroup AddGroup(string name, string description = null)
        {
            var group = new SPTermGroup { Name = name, Description = description };
            Groups.Add(group);
            return group;
        }
    }
}
