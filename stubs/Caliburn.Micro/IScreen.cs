// Stand-in for Caliburn.Micro 3.x IScreen: a view model with a display name that its conductor
// activates and deactivates.
using System.ComponentModel;

namespace Caliburn.Micro
{
    public interface IScreen : IActivate, IDeactivate, INotifyPropertyChanged
    {
        string DisplayName { get; set; }
    }
}
