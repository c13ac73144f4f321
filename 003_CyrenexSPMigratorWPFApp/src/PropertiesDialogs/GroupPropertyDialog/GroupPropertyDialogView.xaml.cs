/*
 * Code-behind for the group properties child window; the constructor only loads its XAML layout.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.GroupPropertyDialog
{
    public partial class GroupPropertyDialogView : ChildWindow
    {
        public GroupPropertyDialogView()
        {
            InitializeComponent();
        }
    }
}
