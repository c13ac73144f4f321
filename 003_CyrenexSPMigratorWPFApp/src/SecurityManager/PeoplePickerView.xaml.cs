using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>The view of a PeoplePicker: its search box, what the search found and the chosen principals.</summary>
    public partial class PeoplePickerView : UserControl
    {
        public PeoplePickerView()
        {
            InitializeComponent();
        }
    }
}
