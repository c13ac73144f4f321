/*
 * Code-behind for the WPF list properties grid view. Its partial class only calls
 * InitializeComponent, so the layout and bindings are in the matching XAML file.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls
{
    using System.Windows;
    using System.Windows.Controls;
    using Caliburn.Micro;
    using Cyrenex.SPMigrator.Helper.Common;
    using Cyrenex.SPMigrator.Helper.ConfigPackage;
    using Cyrenex.SPMigrator.Services.Common;
    using Cyrenex.SPMigrator.SKModels.Common;
    using Cyrenex.SPMigrator.SKModels.Governance;
    using Cyrenex.SPMigrator.SKModels.SecurityManager;
    using Cyrenex.SPMigrator.SKModels.ViewModel;
    using Cyrenex.SPMigrator.WPF.App.Helper;
    using DocumentFormat.OpenXml.Drawing.Diagrams;

    /// <summary>
    /// Interaction logic for SPListPropertiesGridControlView.xaml
    /// </summary>
    public partial class SPListPropertiesGridControlView : UserControl
    {
        public SPListPropertiesGridControlView()
        {
            // This call builds the XAML elements; named elements cannot be used before it runs.
            InitializeComponent();
        }
    }
}
