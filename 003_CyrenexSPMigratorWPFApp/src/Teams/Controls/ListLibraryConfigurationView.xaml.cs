/*
 * Code-behind for the list and library configuration control; its constructor only loads the
 * XAML-defined layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    /// <summary>
    /// Interaction logic for ListLibraryConfigurationView.xaml
    /// </summary>
    public partial class ListLibraryConfigurationView : UserControl
    {
        public ListLibraryConfigurationView()
        {
            InitializeComponent();
        }
    }
}
