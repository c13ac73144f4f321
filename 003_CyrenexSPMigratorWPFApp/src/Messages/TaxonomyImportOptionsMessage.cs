using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// What the term store import dialog answers on Ok for the screen ViewModelId: the workbook and
    /// the behaviours the import runs with.
    /// </summary>
    public class TaxonomyImportOptionsMessage
    {
        public Guid ViewModelId { get; set; }
        public TaxonomyImportOptions Options { get; set; }
    }
}
