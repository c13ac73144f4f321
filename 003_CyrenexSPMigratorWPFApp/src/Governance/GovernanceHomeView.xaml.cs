/*
 * Code-behind for a WPF user control whose layout comes from its XAML; the constructor only loads
 * that markup.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance {
    /// <summary>
    /// Interaction logic for GovernanceHomeView.xaml
    /// </summary>
    public partial class GovernanceHomeView : UserControl {
        public GovernanceHomeView() {
            InitializeComponent();
        }
    }
}
