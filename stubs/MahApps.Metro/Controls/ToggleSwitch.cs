// Stand-in for MahApps.Metro's ToggleSwitch: an on/off switch (the governance data-collection job
// view names one, x:Name only). Plain WPF toggle button behaviour: a click flips IsChecked.
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls
{
    public class ToggleSwitch : ToggleButton
    {
    }
}
