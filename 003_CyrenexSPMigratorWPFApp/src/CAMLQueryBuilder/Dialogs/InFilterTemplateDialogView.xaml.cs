/*
 * Code-behind for a MahApps ChildWindow dialog whose content comes entirely from its XAML, which
 * the constructor loads through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Cyrenex.SPMigrator.WPF.App.Behaviors;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Dialogs
{
    /// <summary>
    /// Interaction logic for InFilterTemplateDialogView.xaml
    /// </summary>
    public partial class InFilterTemplateDialogView : MahApps.Metro.SimpleChildWindow.ChildWindow
    {
        public InFilterTemplateDialogView()
        {            
            InitializeComponent();
        }        
    }
}
