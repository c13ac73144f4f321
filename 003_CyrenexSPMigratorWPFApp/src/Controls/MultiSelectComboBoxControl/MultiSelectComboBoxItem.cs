using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl
{
    /// <summary>
    /// One entry of the multi-select combo box: the object it stands for (a name, a permission level,
    /// an audit event ...), the key that identifies it across rebuilt lists, and how it shows.
    /// </summary>
    public class MultiSelectComboBoxItem : PropertyChangedBase
    {
        private object dataItem;
        private string id;
        private ComboBoxItemType itemType = ComboBoxItemType.CheckBox;
        private string imagePath;
        private bool isSelected;

        /// <summary>
        /// The object the entry stands for; its text is what the box shows.
        /// </summary>
        public object DataItem
        {
            get => dataItem;
            set
            {
                dataItem = value;
                NotifyOfPropertyChange(() => DataItem);
            }
        }

        /// <summary>
        /// The key of the entry: a selection made of new items finds its entries by this key.
        /// </summary>
        public string Id
        {
            get => id;
            set
            {
                id = value;
                NotifyOfPropertyChange(() => Id);
            }
        }

        /// <summary>
        /// A plain entry is a check box; callers set Header for group captions and Button for action entries.
        /// </summary>
        public ComboBoxItemType ItemType
        {
            get => itemType;
            set
            {
                itemType = value;
                NotifyOfPropertyChange(() => ItemType);
            }
        }

        /// <summary>
        /// Pack path of the icon shown before the entry's text; none when empty.
        /// </summary>
        public string ImagePath
        {
            get => imagePath;
            set
            {
                imagePath = value;
                NotifyOfPropertyChange(() => ImagePath);
            }
        }

        /// <summary>
        /// Whether the entry's check box is ticked; the control keeps it in step with its SelectedItems.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public override string ToString() => DataItem?.ToString() ?? string.Empty;
    }
}
