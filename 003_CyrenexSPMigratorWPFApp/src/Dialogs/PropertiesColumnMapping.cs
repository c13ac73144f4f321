using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// One row of a column mapping dialog: a column (its field in SourceField) and the columns
    /// dropped onto it. A single-value column holds one MappedColumn; a multi-value column lists
    /// them in MappedColumns (which keeps a trailing null entry as the drop slot), and MappedFields
    /// holds the fields sent on to the migration. The mappings store saves it as the
    /// SKModels.Mapping row of the same shape (AutoMapper maps the two).
    /// </summary>
    public class PropertiesColumnMapping : PropertyChangedBase
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string InternalName { get; set; }
        public string Type { get; set; }
        public string NodeType { get; set; }
        public bool IsMulti { get; set; }
        public bool IsUnique { get; set; }
        public bool IsRequired { get; set; }
        public SKField SourceField { get; set; }

        private bool isMapped;
        public bool IsMapped
        {
            get { return isMapped; }
            set { isMapped = value; NotifyOfPropertyChange(() => IsMapped); }
        }

        private string mappedColumn;
        public string MappedColumn
        {
            get { return mappedColumn; }
            set { mappedColumn = value; NotifyOfPropertyChange(() => MappedColumn); }
        }

        private BindableCollection<string> mappedColumns = new BindableCollection<string>();
        public BindableCollection<string> MappedColumns
        {
            get { return mappedColumns; }
            set { mappedColumns = value; NotifyOfPropertyChange(() => MappedColumns); }
        }

        private List<SKField> mappedFields = new List<SKField>();
        public List<SKField> MappedFields
        {
            get { return mappedFields; }
            set { mappedFields = value; NotifyOfPropertyChange(() => MappedFields); }
        }
    }
}
