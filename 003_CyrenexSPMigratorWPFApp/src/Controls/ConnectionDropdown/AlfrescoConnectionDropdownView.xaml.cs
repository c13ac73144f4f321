/*
 * Code-behind for a user control that only loads its XAML-defined layout and adds no behavior of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;


namespace Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown
{
    /// <summary>
    /// Interaction logic for AlfrescoConnectionDropdownView.xaml
    /// </summary>
    public partial class AlfrescoConnectionDropdownView : UserControl
    {
        public AlfrescoConnectionDropdownView()
        {
            InitializeComponent();
        }
    }
}
