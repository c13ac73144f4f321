/*
 * Code-behind for a WPF user control whose constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.BrowserAuth
{
   public partial class BrowserLoginView : UserControl
    {
        public BrowserLoginView()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
