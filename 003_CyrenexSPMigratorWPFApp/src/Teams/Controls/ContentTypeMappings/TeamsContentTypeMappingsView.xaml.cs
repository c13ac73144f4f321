/*
 * Code-behind for the content type mappings control; its only constructor loads the XAML-defined
 * layout through InitializeComponent and adds no behaviour of its own.
 */
using Cyrenex.SPMigrator.SKModels;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.ContentTypeMappings
{
    /// <summary>
    /// Interaction logic for TeamsContentTypeMappingsView.xaml
    /// </summary>
    public partial class TeamsContentTypeMappingsView : UserControl
    {
        public TeamsContentTypeMappingsView()
        {
            InitializeComponent();
        }
    }
}
