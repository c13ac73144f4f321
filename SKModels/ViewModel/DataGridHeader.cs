namespace Cyrenex.SPMigrator.SKModels.ViewModel
{
    /// <summary>
    /// A report grid column as the user arranged it: its header name and saved display position.
    /// </summary>
    public class DataGridHeader
    {
        public DataGridHeader()
        {
        }

        /// <summary>A column with its name, whether it shows, whether the user may hide it, its kind and position.</summary>
        public DataGridHeader(string name, bool isSelected, bool canEnable, Governance.SGFieldType controlType, int columnIndex)
        {
            Name = name;
            IsSelected = isSelected;
            CanEnable = canEnable;
            ControlType = controlType;
            ColumnIndex = columnIndex;
        }

        public DataGridHeader(string name, bool isSelected, Governance.SGFieldType controlType, int columnIndex)
            : this(name, isSelected, true, controlType, columnIndex)
        {
        }

        public DataGridHeader(string name, Governance.SGFieldType controlType, int columnIndex)
            : this(name, false, true, controlType, columnIndex)
        {
        }

        public DataGridHeader(string name, bool isSelected)
            : this(name, isSelected, true, default(Governance.SGFieldType), 0)
        {
        }

        public DataGridHeader(string name, int columnIndex)
            : this(name, false, true, default(Governance.SGFieldType), columnIndex)
        {
        }

        public string Name { get; set; }
        public int ColumnIndex { get; set; }
        /// <summary>Whether the column is shown.</summary>
        public bool IsSelected { get; set; }
        /// <summary>False for columns the user may not hide.</summary>
        public bool CanEnable { get; set; } = true;
        /// <summary>How the column shows and filters its value.</summary>
        public Governance.SGFieldType ControlType { get; set; }
    }
}
