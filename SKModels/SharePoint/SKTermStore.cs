using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A managed metadata term store: its id, name, default language and term groups.
    /// </summary>
    public class SKTermStore
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>The language (LCID) the store's labels are given in.</summary>
        public int DefaultLanguage { get; set; }
        public List<SKTermGroup> TermGroups { get; set; }
    }
}
