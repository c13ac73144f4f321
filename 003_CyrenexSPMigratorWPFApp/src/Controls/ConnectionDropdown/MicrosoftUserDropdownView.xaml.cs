/*
 * Code-behind for the Microsoft user dropdown user control; its constructor only loads the XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32.SafeHandles;

namespace Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown
{
    /// <summary>
    /// Interaction logic for MicrosoftUserDropdownView.xaml
    /// </summary>
    public partial class MicrosoftUserDropdownView : UserControl
    {
        public MicrosoftUserDropdownView()
        {
            InitializeComponent();
        }
    }
}
