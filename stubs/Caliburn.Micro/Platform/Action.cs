// Stand-in for Caliburn.Micro 3.x Action: the attached Action.Target (set on each view ViewModelBinder binds,
// with its DataContext) and Action.TargetWithoutContext (which leaves the element's DataContext as it is: a
// row of a list calls its screen's method and passes itself as $dataContext) name the objects whose methods
// Message.Attach calls.
// It sits in a namespace of its own that only XAML maps (to cal:), so that C# files importing both
// System and Caliburn.Micro keep reading Action as System.Action.
using System.Windows;

namespace Caliburn.Micro.Xaml
{
    public static class Action
    {
        public static readonly DependencyProperty TargetWithoutContextProperty = DependencyProperty.RegisterAttached(
            "TargetWithoutContext", typeof(object), typeof(Action), new PropertyMetadata(null));

        public static object GetTargetWithoutContext(DependencyObject d) => d.GetValue(TargetWithoutContextProperty);

        public static void SetTargetWithoutContext(DependencyObject d, object value) => d.SetValue(TargetWithoutContextProperty, value);

        public static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached(
            "Target", typeof(object), typeof(Action), new PropertyMetadata(null, (d, e) => (d as FrameworkElement)?.SetValue(FrameworkElement.DataContextProperty, e.NewValue)));

        public static object GetTarget(DependencyObject d) => d.GetValue(TargetProperty);

        public static void SetTarget(DependencyObject d, object value) => d.SetValue(TargetProperty, value);

        /// <summary>The object whose methods an element's messages call, when Target or TargetWithoutContext is set on it.</summary>
        internal static object GetHandler(DependencyObject d) => GetTargetWithoutContext(d) ?? GetTarget(d);
    }
}
