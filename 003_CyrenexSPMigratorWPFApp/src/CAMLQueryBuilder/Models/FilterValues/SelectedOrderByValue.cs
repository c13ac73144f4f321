using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models.FilterValues
{
    /// <summary>The field and direction of an order-by row; a row with no field is left out.</summary>
    public class SelectedOrderByValue : PropertyChangedBase
    {
        private SKField sKField;
        private SortType sortType;

        public SKField SKField
        {
            get { return sKField; }
            set { sKField = value; NotifyOfPropertyChange(() => SKField); }
        }

        public SortType SortType
        {
            get { return sortType; }
            set { sortType = value; NotifyOfPropertyChange(() => SortType); }
        }
    }
}
