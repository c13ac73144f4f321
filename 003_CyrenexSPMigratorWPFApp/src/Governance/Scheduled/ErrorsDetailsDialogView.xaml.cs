/*
 * Code-behind for a MahApps child window dialog whose constructor only builds the layout defined
 * in its XAML through InitializeComponent.
 */
using MahApps.Metro.SimpleChildWindow;
using Cyrenex.SKGovernance.Services.Models;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Scheduled
{
    /// <summary>
    /// Interaction logic for ErrorsDetailsDialogView.xaml
    /// </summary>
    public partial class ErrorsDetailsDialogView : ChildWindow
    {
        public ErrorsDetailsDialogView()
        {
            InitializeComponent();
        }
    }
}
