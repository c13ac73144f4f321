using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models
{
    /// <summary>
    /// What the query builder edits: the list's fields, the fields to return, the filter rows,
    /// the order-by rows and the query options. QueryBuilder turns it into CAML.
    /// </summary>
    public class Query : PropertyChangedBase
    {
        private BindableCollection<SKField> allFields = new BindableCollection<SKField>();
        private BindableCollection<SKField> selectedFields = new BindableCollection<SKField>();
        private BindableCollection<Filter> filters = new BindableCollection<Filter>();
        private BindableCollection<OrderBy> orderBys = new BindableCollection<OrderBy>();
        private QueryOptions queryOptions = new QueryOptions();

        /// <summary>The list's fields that are not chosen for ViewFields.</summary>
        public BindableCollection<SKField> AllFields
        {
            get { return allFields; }
            set { allFields = value; NotifyOfPropertyChange(() => AllFields); }
        }

        /// <summary>The fields written to ViewFields; none returns every field.</summary>
        public BindableCollection<SKField> SelectedFields
        {
            get { return selectedFields; }
            set { selectedFields = value; NotifyOfPropertyChange(() => SelectedFields); }
        }

        public BindableCollection<Filter> Filters
        {
            get { return filters; }
            set { filters = value; NotifyOfPropertyChange(() => Filters); }
        }

        public BindableCollection<OrderBy> OrderBys
        {
            get { return orderBys; }
            set { orderBys = value; NotifyOfPropertyChange(() => OrderBys); }
        }

        public QueryOptions QueryOptions
        {
            get { return queryOptions; }
            set { queryOptions = value; NotifyOfPropertyChange(() => QueryOptions); }
        }
    }
}
