using System;
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// The root node of the managed metadata explorer's tree: a term store (its id and name) with
    /// its term groups.
    /// </summary>
    public class MetaDataGroupSet
    {
        public Guid RootID { get; set; }

        public string RootName { get; set; }

        /// <summary>The language (LCID) the store's labels are given in.</summary>
        public int DefaultLanguage { get; set; }

        public BindableCollection<MetaDataTermGroup> TermGroups { get; set; } = new BindableCollection<MetaDataTermGroup>();
    }
}
