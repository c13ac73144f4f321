// Stand-in for Caliburn.Micro 3.x Message: the attached Message.Attach="Method('arg', ...)" calls
// that method of the element's DataContext when the element is clicked (a button's Click, else a
// left mouse button press). Text arguments are converted to the parameter types (enums by name).
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Caliburn.Micro
{
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        private static void OnAttachChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null || !(target is FrameworkElement element))
                return;

            if (element is ButtonBase button)
                button.Click += (s, e) => Invoke(element);
            else
                element.MouseLeftButtonUp += (s, e) => Invoke(element);
        }

        private static void Invoke(FrameworkElement element)
        {
            var target = Xaml.Action.GetTargetWithoutContext(element) ?? element.DataContext;
            var text = GetAttach(element)?.Trim();
            if (target == null || string.IsNullOrEmpty(text))
                return;

            var open = text.IndexOf('(');
            var name = open < 0 ? text : text.Substring(0, open).Trim();
            var args = open < 0
                ? new string[0]
                : text.Substring(open + 1, text.LastIndexOf(')') - open - 1)
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(a => a.Trim().Trim('\''))
                    .ToArray();

            var method = target.GetType().GetMethods()
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method == null)
                return;

            var parameters = method.GetParameters();
            var values = args.Select((a, i) => a == "$dataContext" ? element.DataContext : Coerce(parameters[i].ParameterType, a)).ToArray();
            method.Invoke(target, values);
        }

        private static object Coerce(Type type, string value)
        {
            if (type.IsEnum)
                return Enum.Parse(type, value);
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }
    }
}
