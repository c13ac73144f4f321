// Stand-in for MahApps.Metro's MetroWindow: the program's main window type (the toast notifier finds
// its parent window as the first open MetroWindow). Plain WPF window behaviour.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
