using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.ViewModel;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models.FilterValues
{
    /// <summary>
    /// What a filter row has chosen: the field, the comparison, how it joins the next row, and
    /// the value in the form the field's type takes (a choice or lookup node, typed choice text,
    /// terms, people, or the values of an In filter). The text typed for other types is
    /// Filter.FilterFieldValue.
    /// </summary>
    public class SelectedFilterValue : PropertyChangedBase
    {
        private FilterSkField filterSkField = new FilterSkField();
        private FilterOperator filterOperator;
        private LogicalOperator logicalOperator;
        private FieldValueNode fieldValueNode;
        private string fillInChoiceValue;
        private MetaDataProperties metaDataProperties;
        private SelectedPrincipals peoplePicker;
        private SelectedPrincipals multiPeoplePicker;
        private BindableCollection<object> selectedFieldValues;

        public FilterSkField FilterSkField
        {
            get { return filterSkField; }
            set { filterSkField = value; NotifyOfPropertyChange(() => FilterSkField); }
        }

        public FilterOperator FilterOperator
        {
            get { return filterOperator; }
            set { filterOperator = value; NotifyOfPropertyChange(() => FilterOperator); }
        }

        public LogicalOperator LogicalOperator
        {
            get { return logicalOperator; }
            set { logicalOperator = value; NotifyOfPropertyChange(() => LogicalOperator); }
        }

        /// <summary>The choice, lookup item or term picked from the field's values.</summary>
        public FieldValueNode FieldValueNode
        {
            get { return fieldValueNode; }
            set { fieldValueNode = value; NotifyOfPropertyChange(() => FieldValueNode); }
        }

        /// <summary>Typed text of a choice field that allows fill-in values; it wins over FieldValueNode.</summary>
        public string FillInChoiceValue
        {
            get { return fillInChoiceValue; }
            set { fillInChoiceValue = value; NotifyOfPropertyChange(() => FillInChoiceValue); }
        }

        public MetaDataProperties MetaDataProperties
        {
            get { return metaDataProperties; }
            set { metaDataProperties = value; NotifyOfPropertyChange(() => MetaDataProperties); }
        }

        /// <summary>People of a single-value person filter; the first one is used.</summary>
        public SelectedPrincipals PeoplePicker
        {
            get { return peoplePicker; }
            set { peoplePicker = value; NotifyOfPropertyChange(() => PeoplePicker); }
        }

        /// <summary>People of an In person filter; each one is a value.</summary>
        public SelectedPrincipals MultiPeoplePicker
        {
            get { return multiPeoplePicker; }
            set { multiPeoplePicker = value; NotifyOfPropertyChange(() => MultiPeoplePicker); }
        }

        /// <summary>Values of an In filter: text, or FieldValueNodes for choice and lookup fields.</summary>
        public BindableCollection<object> SelectedFieldValues
        {
            get { return selectedFieldValues; }
            set { selectedFieldValues = value; NotifyOfPropertyChange(() => SelectedFieldValues); }
        }
    }
}
