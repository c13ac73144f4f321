using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Models
{
    /// <summary>
    /// One filter row: SMFields lists the fields that can be chosen and SelectedField is the chosen
    /// one. SMFields carries XmlIgnore, so XmlSerializer does not write the list of choices, while
    /// SelectedField is written.
    /// </summary>
    public class Filter : PropertyChangedBase
    {
        private BindableCollection<SMField> smFields;
        [XmlIgnore]
        public BindableCollection<SMField> SMFields
        {
            get { return smFields; }
            set
            {
                smFields = value;
                NotifyOfPropertyChange(() => SMFields);
            }
        }

        private SMField selectedField;

        /// <summary>
        /// Gets or sets the <see cref="SMField"/>.
        /// </summary>
        /// <value>
        /// The <see cref="SMField"/>.
        /// </value>
        public SMField SelectedField
        {
            get { return selectedField; }
            set
            {
                selectedField = value;
                NotifyOfPropertyChange(() => SelectedField);
            }
        }

        private FilterValue filterValue;

        /// <summary>
        /// Gets or sets the filter value.
        /// </summary>
        /// <value>
        /// The filter value.
        /// </value>
        public FilterValue FilterValue
        {
            get { return filterValue; }
            set
            {
                filterValue = value;
                NotifyOfPropertyChange(() => FilterValue);
            }
        }
    }

    /// <summary>
    /// A filterable column name paired with its ControlType.
    /// </summary>
    public class SMField : PropertyChangedBase
    {
        private string colName;
        /// <summary>
        /// Gets or sets the name of the col.
        /// </summary>
        /// <value>
        /// The name of the col.
        /// </value>
        public string ColumnName
        {
            get { return colName; }
            set
            {
                colName = value;
                NotifyOfPropertyChange(() => ColumnName);
            }
        }

        private ControlType controlType;

        /// <summary>
        /// Gets or sets the type of the control.
        /// </summary>
        /// <value>
        /// The type of the control.
        /// </value>
        public ControlType ControlType
        {
            get { return controlType; }
            set
            {
                controlType = value;
                NotifyOfPropertyChange(() => ControlType);
            }
        }

        /// <summary>
        /// Copies both values into a new instance. The backing field and the ControlType property
        /// hold the same value.
        /// </summary>
        public SMField CloneObject()
        {
            return new SMField()
            {
                ColumnName = ColumnName,
                ControlType = controlType,
            };
        }
    }

    /// <summary>
    /// Represents specific filtering options per datagrid.
    /// </summary>
    /// <seealso cref="Caliburn.Micro.PropertyChangedBase" />
    public class FilterValue : PropertyChangedBase
    {
        /// <summary>
        /// The filter operator
        /// </summary>
        private FilterOperator filterOperator;

        /// <summary>
        /// The is filter value control visible
        /// </summary>
        private bool isFilterValueControlVisible;

        /// <summary>
        /// The control type
        /// </summary>
        private ControlType controlType;

        /// <summary>
        /// The filter operators
        /// </summary>
        private BindableCollection<FilterOperator> filterOperators;
        /// <summary>
        /// The selected time span filter
        /// </summary>
        private GridViewTimeSpanFilter selectedTimeSpanFilter;

        /// <summary>
        /// The logical operator
        /// </summary>
        private LogicalOperator logicalOperator;

        [XmlIgnore]
        private PeoplePicker multiPeoplePicker;

        /// <summary>
        /// The field values
        /// </summary>
        private ObservableCollection<Controls.MultiSelectComboBoxControl.MultiSelectComboBoxItem> fieldValues;
        /// <summary>
        /// The selected field values
        /// </summary>
        private ObservableCollection<Controls.MultiSelectComboBoxControl.MultiSelectComboBoxItem> selectedFieldValues;

        /// <summary>
        /// The filter field value
        /// </summary>
        private string filterFieldValue;
        /// <summary>
        /// The can collaspe filter operators
        /// </summary>
        private bool canCollaspeFilterOperators;

        /// <summary>
        /// Gets or sets the filter operator.
        /// </summary>
        /// <value>
        /// The filter operator.
        /// </value>
        public FilterOperator FilterOperator
        {
            get { return filterOperator; }
            set
            {
                filterOperator = value;
                NotifyOfPropertyChange(() => FilterOperator);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is filter value control visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is filter value control visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsFilterValueControlVisible
        {
            get { return isFilterValueControlVisible; }
            set
            {
                isFilterValueControlVisible = value;
                NotifyOfPropertyChange(() => IsFilterValueControlVisible);
            }
        }

        /// <summary>
        /// Gets or sets the type of the control.
        /// </summary>
        /// <value>
        /// The type of the control.
        /// </value>
        public ControlType ControlType
        {
            get { return controlType; }
            set
            {
                controlType = value;
                NotifyOfPropertyChange(() => ControlType);
            }
        }

        /// <summary>
        /// Gets or sets the filter operators.
        /// </summary>
        /// <value>
        /// The filter operators.
        /// </value>
        [XmlIgnore]
        public BindableCollection<FilterOperator> FilterOperators
        {
            // FilterOperators carries XmlIgnore, so it is not written by XmlSerializer.
            // GenerateFilterOperators can rebuild it.
            get { return filterOperators; }
            set
            {
                filterOperators = value;
                NotifyOfPropertyChange(() => FilterOperators);
            }
        }

        public GridViewTimeSpanFilter SelectedTimeSpanFilter
        {
            get { return selectedTimeSpanFilter; }
            set
            {
                selectedTimeSpanFilter = value;
                NotifyOfPropertyChange(() => SelectedTimeSpanFilter);
            }
        }

        /// <summary>
        /// Gets or sets the logical operator.
        /// </summary>
        /// <value>
        /// The logical operator.
        /// </value>
        public LogicalOperator LogicalOperator
        {
            get { return logicalOperator; }
            set
            {
                logicalOperator = value;
                NotifyOfPropertyChange(() => LogicalOperator);
            }
        }
        /// <summary>
        /// Gets or sets the multi people picker.
        /// </summary>
        /// <value>
        /// The multi people picker.
        /// </value>
        [XmlIgnore]
        public PeoplePicker MultiPeoplePicker
        {
            // The picker itself carries XmlIgnore. The chosen principals are held in
            // SelectedPickerItems, which is written.
            get { return multiPeoplePicker; }
            set
            {
                multiPeoplePicker = value;
                NotifyOfPropertyChange(() => MultiPeoplePicker);
            }
        }

        /// <summary>
        /// Gets or sets the selected picker items.
        /// </summary>
        /// <value>
        /// The selected picker items.
        /// </value>
        public List<SMPrincipal> SelectedPickerItems { get; set; }

        /// <summary>
        /// Gets or sets the field values.
        /// </summary>
        /// <value>
        /// The field values.
        /// </value>
        [XmlIgnore]
        public ObservableCollection<Controls.MultiSelectComboBoxControl.MultiSelectComboBoxItem> FieldValues
        {
            // FieldValues carries XmlIgnore and SelectedFieldValues does not, so XmlSerializer
            // keeps only the chosen items, not the full list of options.
            get { return fieldValues; }
            set
            {
                fieldValues = value;
                NotifyOfPropertyChange(() => FieldValues);
            }
        }

        /// <summary>
        /// Gets or sets the selected field values.
        /// </summary>
        /// <value>
        /// The selected field values.
        /// </value>
        public ObservableCollection<Controls.MultiSelectComboBoxControl.MultiSelectComboBoxItem> SelectedFieldValues
        {
            get { return selectedFieldValues; }
            set
            {
                selectedFieldValues = value;
                NotifyOfPropertyChange(() => SelectedFieldValues);
            }
        }

        /// <summary>
        /// Gets or sets the filter field value.
        /// </summary>
        /// <value>
        /// The filter field value.
        /// </value>
        public string FilterFieldValue
        {
            get { return filterFieldValue; }
            set
            {
                filterFieldValue = value;
                NotifyOfPropertyChange(() => FilterFieldValue);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the filter operators can be collapsed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the filter operators can be collapsed; otherwise, <c>false</c>.
        /// </value>
        public bool CanCollaspeFilterOperators
        {
            get { return canCollaspeFilterOperators; }
            set
            {
                canCollaspeFilterOperators = value;
                NotifyOfPropertyChange(() => CanCollaspeFilterOperators);
            }
        }

        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <returns></returns>
        public FilterValue CloneObject()
        {
            // FieldValues, SelectedFieldValues, SelectedPickerItems and FilterOperators are
            // assigned by reference, not copied. They are shared with the source, so adding or
            // removing items in one shows in the other. MultiPeoplePicker is not copied and is
            // null in the result. SelectedTimeSpanFilter is assigned as is.
            return new FilterValue()
            {
                ControlType = ControlType,
                FilterFieldValue = this.filterFieldValue,
                FieldValues = FieldValues,
                FilterOperator = FilterOperator,
                FilterOperators = FilterOperators,
                IsFilterValueControlVisible = IsFilterValueControlVisible,
                LogicalOperator = LogicalOperator,
                SelectedFieldValues = SelectedFieldValues,
                SelectedPickerItems = SelectedPickerItems,
                CanCollaspeFilterOperators = CanCollaspeFilterOperators,
                SelectedTimeSpanFilter = SelectedTimeSpanFilter,
            };
        }

        /// <summary>
        /// Inits the filter operators.
        /// </summary>
        public void GenerateFilterOperators()
        {
            // Lists every FilterOperator value in the order Enum.GetValues gives, which is by
            // underlying value, and selects the first. Example: with members valued 0, 1 and 2,
            // the one valued 0 is selected. Calling this again replaces the list and resets the
            // chosen operator.
            this.FilterOperators = new BindableCollection<FilterOperator>(Enum.GetValues(typeof(FilterOperator)).Cast<FilterOperator>().ToList());
            this.FilterOperator = this.FilterOperators.FirstOrDefault();
        }
    }

    /// <summary>
    /// A grouping option. DisplayName raises change notices, while Path is a plain auto-property
    /// and does not.
    /// </summary>
    public class GroupBy : PropertyChangedBase
    {
        private string displayName;
        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; set; }

        /// <summary>
        /// Copies both strings into a new instance, so cloned views do not share GroupBy items with
        /// their source.
        /// </summary>
        public GroupBy CloneObject()
        {
            return new GroupBy()
            {
                DisplayName = DisplayName,
                Path = this.Path
            };
        }
    }
}
