// Stand-in for Caliburn.Micro 3.x View: the attached View.Model shows a view model in a ContentControl
// through the view ViewLocator finds for it.
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        private static void OnModelChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            if (!(target is ContentControl host))
                return;

            if (args.NewValue == null)
            {
                host.Content = null;
                return;
            }

            var view = ViewLocator.LocateForModel(args.NewValue, host, null);
            ViewModelBinder.Bind(args.NewValue, view, null);
            host.Content = view;
        }
    }
}
