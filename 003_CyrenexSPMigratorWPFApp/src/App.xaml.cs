using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// The program. Its start is AppBootstrapper, declared in App.xaml's resources.
    /// </summary>
    public partial class App : Application
    {
    }
}
