using System.Windows.Controls;
using System.Windows.Media.Animation;
using Caliburn.Micro;
using MahApps.Metro.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Interaction logic for ResourceExplorerView.xaml
    /// </summary>
    public partial class ResourceExplorerView : UserControl
    {
    }
}
