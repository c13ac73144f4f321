using System;
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// A term group node of the managed metadata explorer. Until it is first expanded its TermSets
    /// hold one placeholder set (TermSetID Guid.Empty) when the group has term sets, so the tree
    /// shows it as expandable; expanding it loads the real sets.
    /// </summary>
    public class MetaDataTermGroup
    {
        public Guid GroupID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public BindableCollection<MetaDataTermSet> TermSets { get; set; } = new BindableCollection<MetaDataTermSet>();
    }
}
