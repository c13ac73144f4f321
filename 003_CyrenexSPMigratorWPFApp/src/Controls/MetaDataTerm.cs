using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// A term node of the managed metadata explorer, with the terms under it.
    /// </summary>
    public class MetaDataTerm
    {
        public Guid TermId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>The term's description in each language (LCID).</summary>
        public Dictionary<int, string> DescriptionByLanguage { get; set; }

        /// <summary>The id of the term set the term belongs to.</summary>
        public Guid TermSetID { get; set; }

        /// <summary>The name of the term set the term belongs to.</summary>
        public string TermSet { get; set; }

        public BindableCollection<MetaDataTerm> Terms { get; set; } = new BindableCollection<MetaDataTerm>();
    }
}
