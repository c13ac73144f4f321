// Stand-in for Caliburn.Micro 3.x Message: the attached Message.Attach text holds one or more
// messages separated by ';'. A message is either "Method(args)" (sent on a button's Click, else
// a left mouse button release) or "[Event Name] = [Action Method(args)]" (sent when the element
// raises that event). The method with that name and argument count is called on the first action target
// (Action.Target or Action.TargetWithoutContext: a bound view's view model) found from the element up
// through its parents that has one, else on the element's DataContext, as Caliburn's SetMethodBinding does;
// so a button in a row template calls its screen's method. Arguments: 'text' or a literal
// (converted to the parameter type, enums by name), $dataContext, $eventArgs, $source (the
// element), $source.Property / $this.Property, and ElementName.Property for a named element.
// A Hyperlink's message is sent on its Click, from the element holding it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Caliburn.Micro
{
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly MethodInfo HandlerMethod = typeof(Handler).GetMethod(nameof(Handler.Raise));

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);

        private static void OnAttachChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var element = target as FrameworkElement;
            var link = target as System.Windows.Documents.Hyperlink;
            if (args.OldValue != null || (element == null && link == null) || !(args.NewValue is string text))
                return;

            foreach (var part in SplitTopLevel(text, ';'))
            {
                string eventName = null, action = part.Trim();
                if (action.StartsWith("[Event", StringComparison.Ordinal))
                {
                    var close = action.IndexOf(']');
                    eventName = action.Substring(6, close - 6).Trim();
                    var start = action.IndexOf("[Action", close, StringComparison.Ordinal);
                    action = action.Substring(start + 7, action.LastIndexOf(']') - start - 7).Trim();
                }
                if (action.Length == 0)
                    continue;

                // A Hyperlink (a content element, not a FrameworkElement) sends its message on Click,
                // resolved from the element that holds it (Caliburn's Hyperlink convention).
                if (link != null)
                {
                    if (eventName == null || eventName == "Click")
                        link.Click += (s, e) => { if (link.Parent is FrameworkElement holder) new Handler(holder, action).Raise(s, e); };
                    continue;
                }
                var handler = new Handler(element, action);
                if (eventName == null)
                {
                    if (element is ButtonBase button)
                        button.Click += (s, e) => handler.Raise(s, e);
                    else
                        element.MouseLeftButtonUp += (s, e) => handler.Raise(s, e);
                    continue;
                }
                var eventInfo = element.GetType().GetEvent(eventName);
                eventInfo?.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, handler, HandlerMethod));
            }
        }

        private static IEnumerable<string> SplitTopLevel(string text, char separator)
        {
            int depth = 0, from = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'') quoted = !quoted;
                else if (!quoted && (c == '(' || c == '[')) depth++;
                else if (!quoted && (c == ')' || c == ']')) depth--;
                else if (!quoted && depth == 0 && c == separator)
                {
                    yield return text.Substring(from, i - from);
                    from = i + 1;
                }
            }
            yield return text.Substring(from);
        }

        /// <summary>One message of an element: calls its action when raised.</summary>
        private class Handler
        {
            private readonly FrameworkElement _element;
            private readonly string _name;
            private readonly string[] _args;

            public Handler(FrameworkElement element, string action)
            {
                _element = element;
                var open = action.IndexOf('(');
                _name = open < 0 ? action : action.Substring(0, open).Trim();
                _args = open < 0
                    ? new string[0]
                    : SplitTopLevel(action.Substring(open + 1, action.LastIndexOf(')') - open - 1), ',')
                        .Select(a => a.Trim()).Where(a => a.Length > 0).ToArray();
            }

            public void Raise(object sender, EventArgs e)
            {
                object target = null;
                MethodInfo method = null;
                for (DependencyObject current = _element; current != null && method == null; current = Parent(current))
                {
                    target = Xaml.Action.GetHandler(current);
                    method = FindMethod(target);
                }
                if (method == null)
                {
                    target = _element.DataContext;
                    method = FindMethod(target);
                }
                if (method == null)
                    return;

                var parameters = method.GetParameters();
                var values = _args.Select((a, i) => Coerce(parameters[i].ParameterType, Resolve(a, e))).ToArray();
                try
                {
                    method.Invoke(target, values);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }

            private MethodInfo FindMethod(object target) => target?.GetType().GetMethods()
                .FirstOrDefault(m => m.Name == _name && m.GetParameters().Length == _args.Length);

            private static DependencyObject Parent(DependencyObject element) =>
                (element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);

            private object Resolve(string arg, EventArgs e)
            {
                if (arg.StartsWith("'", StringComparison.Ordinal))
                    return arg.Trim('\'');
                switch (arg)
                {
                    case "$dataContext": return _element.DataContext;
                    case "$eventArgs": return e;
                    case "$source":
                    case "$this": return _element;
                }
                var dot = arg.IndexOf('.');
                if (dot < 0)
                    return arg;
                var owner = arg.Substring(0, dot);
                object source = owner == "$source" || owner == "$this" ? _element : _element.FindName(owner);
                if (source == null)
                    return arg;
                foreach (var name in arg.Substring(dot + 1).Split('.'))
                    source = source?.GetType().GetProperty(name)?.GetValue(source);
                return source;
            }

            private static object Coerce(Type type, object value)
            {
                if (!(value is string text) || type == typeof(string) || type == typeof(object))
                    return value;
                if (type.IsEnum)
                    return Enum.Parse(type, text);
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            }
        }
    }
}
