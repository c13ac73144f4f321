using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models.FilterValues
{
    /// <summary>
    /// A field offered in a filter or order-by row. A row with no field chosen holds one whose
    /// SKField has an empty Id, which QueryBuilder skips.
    /// </summary>
    public class FilterSkField : PropertyChangedBase
    {
        private SKField sKField;

        public SKField SKField
        {
            get { return sKField; }
            set { sKField = value; NotifyOfPropertyChange(() => SKField); NotifyOfPropertyChange(() => DisplayName); }
        }

        /// <summary>The text the field drop-downs show.</summary>
        public string DisplayName => SKField?.DisplayName ?? SKField?.InternalName;

        public FilterSkField()
        {
            SKField = new SKField();
        }

        public FilterSkField(SKField field)
        {
            SKField = field;
        }
    }
}
