/*
 * WPF user control code-behind whose constructor builds its XAML-defined layout before use.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    public partial class CreateGroupView : UserControl
    {
        public CreateGroupView()
        {
            InitializeComponent();
        }
    }
}
