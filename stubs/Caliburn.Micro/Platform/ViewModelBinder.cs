// Stand-in for Caliburn.Micro 3.x ViewModelBinder: binds a view to its view model (Action.Target: its DataContext
// and the target of its elements' messages),
// then applies the naming conventions to the view's named elements (x:Name, the names in the view's own
// name scope, so not those of templates or of nested views):
// - a name matching a public method of the view model: the element's default event (a button's or menu
//   item's Click, else a left mouse button release) calls the method, unless the element attaches its own
//   action (Message.Attach); a bool property Can<Name>, if any, drives IsEnabled through a binding, so it
//   is re-read on each PropertyChanged of it, unless IsEnabled is set in XAML;
// - a name matching a property: ConventionManager binds the element's default property to it.
// The view model, when view-aware (a Screen), keeps the view (IViewAware.AttachView), and hears once that
// the view is loaded (OnViewLoaded).
// A view is given its conventions once; its handlers and bindings then follow its DataContext.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        private static readonly DependencyProperty ConventionsAppliedProperty = DependencyProperty.RegisterAttached(
            "ConventionsApplied", typeof(bool), typeof(ViewModelBinder), new PropertyMetadata(false));

        private static readonly DependencyProperty ViewLoadedHookedProperty = DependencyProperty.RegisterAttached(
            "ViewLoadedHooked", typeof(bool), typeof(ViewModelBinder), new PropertyMetadata(false));

        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (!(view is FrameworkElement element))
                return;

            Xaml.Action.SetTarget(element, viewModel);
            (viewModel as IViewAware)?.AttachView(view, context);
            if (viewModel is Screen screen && !(bool)element.GetValue(ViewLoadedHookedProperty))
            {
                // The view model hears once that this view is loaded (now, if it already is); a view shown
                // again (ViewLocator hands back the attached view) is not announced again.
                element.SetValue(ViewLoadedHookedProperty, true);
                if (element.IsLoaded)
                    screen.RaiseViewLoaded(element);
                else
                {
                    RoutedEventHandler loaded = null;
                    loaded = (s, e) => { element.Loaded -= loaded; screen.RaiseViewLoaded(element); };
                    element.Loaded += loaded;
                }
            }
            if (viewModel == null || (bool)element.GetValue(ConventionsAppliedProperty))
                return;
            element.SetValue(ConventionsAppliedProperty, true);

            var modelType = viewModel.GetType();
            foreach (var named in NamedElements(element))
            {
                if (!(named.Value is FrameworkElement target) || ReferenceEquals(target, element))
                    continue;

                if (FindMethods(modelType, named.Key).Any())
                {
                    BindAction(element, target, named.Key, modelType);
                    continue;
                }

                var property = FindProperty(modelType, named.Key);
                if (property != null)
                    ConventionManager.BindProperty(target, property, modelType);
            }
        }

        /// <summary>
        /// The names of a view built from XAML, which its own name scope lists; else the named elements of its
        /// logical tree, without going into a nested element that holds a name scope of its own (a nested view).
        /// </summary>
        private static List<KeyValuePair<string, object>> NamedElements(FrameworkElement view)
        {
            if (NameScope.GetNameScope(view) is IEnumerable<KeyValuePair<string, object>> names)
                return names.ToList();

            var found = new List<KeyValuePair<string, object>>();
            var pending = new Stack<object>(LogicalTreeHelper.GetChildren(view).Cast<object>());
            while (pending.Count > 0)
            {
                if (!(pending.Pop() is FrameworkElement child) || NameScope.GetNameScope(child) != null)
                    continue;
                if (!string.IsNullOrEmpty(child.Name))
                    found.Add(new KeyValuePair<string, object>(child.Name, child));
                foreach (var next in LogicalTreeHelper.GetChildren(child))
                    pending.Push(next);
            }
            return found;
        }

        private static void BindAction(FrameworkElement view, FrameworkElement element, string name, Type modelType)
        {
            var guard = FindProperty(modelType, "Can" + name);
            if (guard != null && guard.PropertyType == typeof(bool) && !ConventionManager.IsSet(element, UIElement.IsEnabledProperty))
                element.SetBinding(UIElement.IsEnabledProperty, new Binding(guard.Name) { Mode = BindingMode.OneWay });

            if (Message.GetAttach(element) != null)
                return;

            if (element is ButtonBase button)
                button.Click += (s, e) => Invoke(view, name);
            else if (element is MenuItem menuItem)
                menuItem.Click += (s, e) => Invoke(view, name);
            else
                element.MouseLeftButtonUp += (s, e) => Invoke(view, name);
        }

        /// <summary>
        /// Calls the method of the view's current view model: the overload with the fewest parameters, each given
        /// its default (the optional value, else false, 0 or null), as no text names arguments here.
        /// </summary>
        private static void Invoke(FrameworkElement view, string name)
        {
            var target = view.DataContext;
            var method = target == null ? null : FindMethods(target.GetType(), name).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            if (method == null)
                return;

            var values = method.GetParameters()
                .Select(p => p.HasDefaultValue ? p.DefaultValue
                    : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)
                .ToArray();
            try
            {
                method.Invoke(target, values);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        private static IEnumerable<MethodInfo> FindMethods(Type type, string name)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == name && !m.IsSpecialName && !m.ContainsGenericParameters && m.DeclaringType != typeof(object));
        }

        /// <summary>The public readable property of that name, the most derived one where a class hides its base's.</summary>
        internal static PropertyInfo FindProperty(Type type, string name)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name == name && p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null)
                .OrderByDescending(p => Depth(p.DeclaringType))
                .FirstOrDefault();
        }

        private static int Depth(Type type)
        {
            int depth = 0;
            for (; type != null; type = type.BaseType)
                depth++;
            return depth;
        }
    }
}
