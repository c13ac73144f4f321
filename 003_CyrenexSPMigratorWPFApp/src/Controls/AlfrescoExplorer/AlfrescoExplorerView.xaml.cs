/*
 * Code-behind for the Alfresco explorer user control; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls.AlfrescoExplorer
{
    /// <summary>
    /// Interaction logic for AlfrescoExplorerView.xaml
    /// </summary>
    public partial class AlfrescoExplorerView : UserControl
    {
        public AlfrescoExplorerView()
        {
            InitializeComponent();
        }
    }
}
