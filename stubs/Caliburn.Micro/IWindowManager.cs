// Stand-in for Caliburn.Micro 3.x IWindowManager: shows a view model in a window of its view.
using System.Collections.Generic;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }
}
