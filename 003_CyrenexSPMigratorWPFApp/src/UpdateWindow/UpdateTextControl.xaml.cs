/*
 * Code-behind for the update text control: a mouse-down handler forwards to NavigateTo, which
 * opens the HelpUrl of a newly created VersionInfo through Process.Start.
 */
using Cyrenex.SPMigrator.SKModels.Deployment;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.UpdateWindow
{
    /// <summary>
    /// Interaction logic for UpdateTextControl.xaml
    /// </summary>
    public partial class UpdateTextControl : UserControl
    {      
        public UpdateTextControl()
        {
            InitializeComponent();  
        }
        public void NavigateTo()
        {
            // Each call builds a fresh VersionInfo instead of using one handed in.
            var vi = new VersionInfo();
            System.Diagnostics.Process.Start(vi.HelpUrl);
        }

        private void NavigateTo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigateTo();
        }
    }
}
