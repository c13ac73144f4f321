/*
 * Code-behind for the content-type migration dialog, a MahApps.Metro ChildWindow whose constructor
 * adds no behavior of its own.
 */
using Caliburn.Micro;
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ContentTypeMigrationDialog
{
    /// <summary>
    /// Interaction logic for ContentTypeMigrationDialogView.xaml
    /// </summary>
    public partial class ContentTypeMigrationDialogView : ChildWindow
    {
        public ContentTypeMigrationDialogView()
        {
        }
    }

}
