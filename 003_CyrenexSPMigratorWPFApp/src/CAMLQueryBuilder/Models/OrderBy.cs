using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models.FilterValues;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models
{
    /// <summary>
    /// One order-by row: the fields it can sort on and the field and direction chosen.
    /// </summary>
    public class OrderBy : PropertyChangedBase
    {
        private List<FilterSkField> filterSkFields;
        private SelectedOrderByValue selectedOrderByValue;

        public List<FilterSkField> FilterSkFields
        {
            get { return filterSkFields; }
            set { filterSkFields = value; NotifyOfPropertyChange(() => FilterSkFields); }
        }

        public SelectedOrderByValue SelectedOrderByValue
        {
            get { return selectedOrderByValue; }
            set { selectedOrderByValue = value; NotifyOfPropertyChange(() => SelectedOrderByValue); }
        }

        /// <summary>Fields are offered by display name, in a list of the row's own.</summary>
        public OrderBy(List<FilterSkField> sKFields)
        {
            FilterSkFields = new List<FilterSkField>(sKFields.OrderBy(s => s.SKField.DisplayName));
            SelectedOrderByValue = new SelectedOrderByValue();
        }

        public OrderBy()
        {
            FilterSkFields = new List<FilterSkField>();
            SelectedOrderByValue = new SelectedOrderByValue();
        }
    }
}
