// Stand-in for Caliburn.Micro 3.x Action: the attached Action.TargetWithoutContext names the object
// whose method Message.Attach calls, leaving the element's DataContext as it is (a row of a list
// calls its screen's method and passes itself as $dataContext).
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
    }
}
