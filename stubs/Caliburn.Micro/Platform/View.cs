// Stand-in for Caliburn.Micro 3.x View: the attached View.Model shows a view model in a ContentControl
// through the view ViewLocator finds for it. A view model's view shown again elsewhere first leaves the
// ContentControl that showed it (SetContentProperty).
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
            SetContentProperty(host, view);
        }

        /// <summary>Shows view in host, taking it out of the ContentControl it is shown in, if another.</summary>
        internal static void SetContentProperty(ContentControl host, UIElement view)
        {
            if (view is FrameworkElement element && element.Parent is ContentControl previous && !ReferenceEquals(previous, host))
                previous.Content = null;
            host.Content = view;
        }
    }
}
