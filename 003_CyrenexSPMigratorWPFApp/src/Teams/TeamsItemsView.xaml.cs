/*
 * Code-behind for the Teams items view. It only loads the XAML through InitializeComponent. All
 * behaviour lives in TeamsItemsViewModel.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Xaml;

namespace Cyrenex.SPMigrator.WPF.App.Teams
{
    /// <summary>
    /// Interaction logic for TeamsItemsView.xaml
    /// </summary>
    public partial class TeamsItemsView : UserControl
    {
        public TeamsItemsView()
        {
            InitializeComponent();
        }
    }
}
