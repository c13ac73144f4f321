/*
 * Code-behind for the information dialog, hosted as a MahApps ChildWindow; its constructor only
 * loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.InformationDialog
{
    /// <summary>
    /// Interaction logic for InfoDailogView.xaml
    /// </summary>
    public partial  class InfoDailogView : MahApps.Metro.SimpleChildWindow.ChildWindow
    {
        public InfoDailogView()
        {
            InitializeComponent();
        }
    }
}
