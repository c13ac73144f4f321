/*
 * Code-behind for a MahApps child-window dialog that shows schedule information; it only loads its
 * XAML, and its title and message come from bindings.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;
using Cyrenex.SPMigrator.WPF.App.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.ScheduleInfoDialog
{
    /// <summary>
    /// Interaction logic for ScheduleInfoDialogView.xaml
    /// </summary>
    public partial class ScheduleInfoDialogView : ChildWindow
    {
        public ScheduleInfoDialogView()
        {
            InitializeComponent();
        }
    }
}
