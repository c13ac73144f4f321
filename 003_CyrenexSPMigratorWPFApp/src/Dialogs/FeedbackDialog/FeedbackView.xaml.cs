/*
 * Code-behind for the feedback view, a WPF UserControl whose constructor only loads its
 * XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.FeedbackDialog
{
    /// <summary>
    /// Interaction logic for FeedbackView.xaml
    /// </summary>
    public partial class FeedbackView : UserControl
    {
        public FeedbackView()
        {
            InitializeComponent();
        }
    }
}
