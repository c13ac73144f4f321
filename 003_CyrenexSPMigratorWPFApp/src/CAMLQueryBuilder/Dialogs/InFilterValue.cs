using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Dialogs
{
    /// <summary>One value typed in the IN-filter dialog (an item ID for a lookup field).</summary>
    public class InFilterValue : PropertyChangedBase
    {
        private string value;

        public string Value
        {
            get { return value; }
            set { this.value = value; NotifyOfPropertyChange(() => Value); }
        }
    }
}
