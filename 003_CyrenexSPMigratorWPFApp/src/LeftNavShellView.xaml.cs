/*
 * Code-behind for the left navigation shell user control; its only work is loading the control's
 * XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using System.Windows.Markup;
namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// Interaction logic for LeftNavShellView.xaml
    /// </summary>
    public partial class LeftNavShellView : UserControl
    {
        public LeftNavShellView()
        {
            InitializeComponent();
        }
    }
}
