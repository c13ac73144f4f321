/*
 * Code-behind for the update dialog, a MahApps CustomDialog whose constructor only loads the XAML
 * layout.
 */
using Cyrenex.SPMigrator.WPF.App.UpdateWindow;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;
using Cyrenex.SPMigrator.SKModels.Deployment;
using System.Security.AccessControl;

namespace Cyrenex.SPMigrator.WPF.App.UpdateWindow
{
    /// <summary>
    /// Interaction logic for UpdateWindowView.xaml
    /// </summary>
    public partial class UpdateWindowView : CustomDialog
    {
        public UpdateWindowView()
        {
            InitializeComponent();
        }
    }
}
