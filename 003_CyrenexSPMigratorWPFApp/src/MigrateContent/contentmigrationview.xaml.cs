/*
 * Code-behind for the content migration view: the constructor builds the control from its XAML,
 * and it holds no other logic.
 */
using Caliburn.Micro;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Interaction logic for ContentMigrationView.xaml
    /// </summary>
    public partial class ContentMigrationView : UserControl
    {
        /// <summary>
        /// The InitializeComponent call below builds the controls declared in the XAML for this
        /// control.
        /// </summary>
        public ContentMigrationView()
        {
            InitializeComponent();
        }
    }
}
