using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// A term set node of the managed metadata explorer, with the set's settings. Until it is first
    /// expanded its Terms hold one placeholder term (TermId Guid.Empty) when the set has terms;
    /// expanding it loads the real terms. Label follows the language chosen in the explorer.
    /// </summary>
    public class MetaDataTermSet : PropertyChangedBase
    {
        private string label;

        public Guid TermSetID { get; set; }

        /// <summary>The id of the term group the set belongs to.</summary>
        public Guid GroupID { get; set; }

        /// <summary>The name of the term group the set belongs to.</summary>
        public string Group { get; set; }

        public string Label
        {
            get => label;
            set
            {
                label = value;
                NotifyOfPropertyChange(() => Label);
            }
        }

        public string Description { get; set; }

        public bool IsAvailableForTagging { get; set; }

        public bool IsOpenforTermCreation { get; set; }

        public List<string> StakeHolders { get; set; }

        public string Contact { get; set; }

        public string CustomSortOrder { get; set; }

        public Dictionary<string, string> CustomProperties { get; set; }

        public string TermSetType { get; set; }

        /// <summary>The set's name in each language (LCID).</summary>
        public Dictionary<int, string> NameByLanguage { get; set; }

        public BindableCollection<MetaDataTerm> Terms { get; set; } = new BindableCollection<MetaDataTerm>();
    }
}
