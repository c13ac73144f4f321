/*
 * Code-behind for the wizard info user control. Its constructor only calls InitializeComponent to
 * load the XAML, and the class keeps no state.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Models;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    /// <summary>
    /// Interaction logic for WizardInfoView.xaml
    /// </summary>
    public partial class WizardInfoView : UserControl
    {
        public WizardInfoView()
        {
            InitializeComponent();
           
        }
    }
}
