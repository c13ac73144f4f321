using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Models
{
    /// <summary>
    /// Pairs a display text with a separate underlying value and a selection flag for data binding,
    /// so bound lists can show one string while code reads the other. Each setter assigns its field
    /// and then raises a change notification for that property.
    /// </summary>
    public class ListItemModel : PropertyChangedBase
    {
        private string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        private string actualValue;
        public string ActualValue
        {
            get { return actualValue; }
            set
            {
                actualValue = value;
                NotifyOfPropertyChange(() => ActualValue);
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }
    }
}
