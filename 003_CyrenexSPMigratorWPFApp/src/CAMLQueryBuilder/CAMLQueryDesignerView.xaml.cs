/*
 * WPF user control code-behind whose constructor only calls InitializeComponent to build the
 * element tree declared in its paired XAML file.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// Interaction logic for CAMLQueryDesignerView.xaml
    /// </summary>
    public partial class CAMLQueryDesignerView : UserControl
    {
        public CAMLQueryDesignerView()
        {
            InitializeComponent();
        }
    }
}
