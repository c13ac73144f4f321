/*
 * WPF user control code-behind whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>
    /// Interaction logic for SiteMangementView.xaml
    /// </summary>
    public partial class SiteMangementView : UserControl
    {
        public SiteMangementView()
        {
            // Must run first, because elements named in the XAML stay unset until this call.
            InitializeComponent();
        }
    }
}
