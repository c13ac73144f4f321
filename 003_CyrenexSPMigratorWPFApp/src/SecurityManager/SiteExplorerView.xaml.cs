/*
 * Code-behind for the site explorer control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager;
public partial class SiteExplorerView : UserControl
{
    public SiteExplorerView()
    {
        InitializeComponent();

    }
}
