// Stand-in for Caliburn.Micro 3.x ViewModelBinder: binds a view to its view model through its DataContext.
using System.Windows;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (view is FrameworkElement element)
                element.DataContext = viewModel;
        }
    }
}
