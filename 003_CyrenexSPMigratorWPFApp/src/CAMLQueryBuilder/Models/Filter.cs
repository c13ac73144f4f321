using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models.FilterValues;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models
{
    /// <summary>
    /// One filter row. Both constructors set SelectedFilterValue, which QueryBuilder reads without
    /// a null check.
    /// </summary>
    public class Filter : PropertyChangedBase
    {
        private List<FilterSkField> filterSkFields;
        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        /// <value>
        /// The fields.
        /// </value>
        public List<FilterSkField> FilterSkFields
        {
            get { return filterSkFields; }
            set { filterSkFields = value; NotifyOfPropertyChange(() => FilterSkFields); }
        }

        private SelectedFilterValue selectedFilterValue;
        /// <summary>
        /// Gets or sets the selected operator value.
        /// </summary>
        /// <value>
        /// The selected operator value.
        /// </value>
        public SelectedFilterValue SelectedFilterValue
        {
            get { return selectedFilterValue; }
            set { selectedFilterValue = value; NotifyOfPropertyChange(() => SelectedFilterValue); }
        }

        /// <summary>
        /// Raw typed value, used by the single-value path and the boolean In path.
        /// </summary>
        private string filterFieldValue;
        public string FilterFieldValue
        {
            get { return filterFieldValue; }
            set { filterFieldValue = value; NotifyOfPropertyChange(() => FilterFieldValue); }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Filter"/> class.
        /// </summary>
        /// <param name="sKFields">The s k fields.</param>
        public Filter(List<FilterSkField> sKFields)
        {


            // Fields are listed by display name. A new list is built, so the caller's list is not
            // reordered. Passing null throws.
            this.FilterSkFields = new List<FilterSkField>(sKFields.OrderBy(s => s.SKField.DisplayName));
            this.SelectedFilterValue = new SelectedFilterValue();

        }

        public Filter()
        {
            // Starts with an empty field list rather than null.
            this.FilterSkFields = new List<FilterSkField>();
            this.SelectedFilterValue = new SelectedFilterValue();
        }
    }
}
