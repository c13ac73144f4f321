/*
 * Code-behind for a second WPF user control; its constructor only calls InitializeComponent to
 * load the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// Interaction logic for CAMLQueryView.xaml
    /// </summary>
    public partial class CAMLQueryView : UserControl
    {
        public CAMLQueryView()
        {
            InitializeComponent();
        }
    }
}
