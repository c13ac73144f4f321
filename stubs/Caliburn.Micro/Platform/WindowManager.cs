// Stand-in for Caliburn.Micro 3.x WindowManager: finds the root model's view, binds it, puts it in a
// window (EnsureWindow) unless the view is one, activates the model and shows the window.
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro
{
    public class WindowManager : IWindowManager
    {
        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            ViewModelBinder.Bind(rootModel, view, context);

            var window = view as Window ?? EnsureWindow(rootModel, view, false);
            window.DataContext = rootModel;
            if (settings != null)
            {
                foreach (var setting in settings)
                    window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value, null);
            }

            if (Application.Current != null && Application.Current.MainWindow == null)
                Application.Current.MainWindow = window;

            (rootModel as IActivate)?.Activate();
            window.Closed += (s, e) => (rootModel as IDeactivate)?.Deactivate(true);
            window.Show();
        }

        protected virtual Window EnsureWindow(object model, object view, bool isDialog)
        {
            return new Window
            {
                Content = view,
                Title = (model as Screen)?.DisplayName,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
        }
    }
}
