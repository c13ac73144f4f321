// Stand-in for Caliburn.Micro 3.x ConventionManager: the default property of each kind of element, which
// ViewModelBinder binds to the view model's property named as the element, and the binding it sets
// (a text box's binding validates through the view model's IDataErrorInfo, when it has one, so the box shows its errors).
// A property that XAML already sets on the element (a binding or a value) is left alone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    internal static class ConventionManager
    {
        // Bound by convention in place of a ContentControl's Content: shows a view model through the view
        // ViewLocator finds for it, and any other value as it is.
        private static readonly DependencyProperty ConventionContentProperty = DependencyProperty.RegisterAttached(
            "ConventionContent", typeof(object), typeof(ConventionManager), new PropertyMetadata(null, OnConventionContentChanged));

        public static bool IsSet(DependencyObject element, DependencyProperty property)
        {
            return element.ReadLocalValue(property) != DependencyProperty.UnsetValue;
        }

        /// <summary>The property an element of this kind shows a value through; none for a PasswordBox (its password is not bindable) or other kinds.</summary>
        private static DependencyProperty GetDefaultProperty(FrameworkElement element)
        {
            switch (element)
            {
                case PasswordBox _: return null;
                case TextBox _: return TextBox.TextProperty;
                case ToggleButton _: return ToggleButton.IsCheckedProperty;
                case ItemsControl _: return ItemsControl.ItemsSourceProperty;
                case ContentControl _: return ContentControl.ContentProperty;
                case TextBlock _: return TextBlock.TextProperty;
                case Image _: return Image.SourceProperty;
                case RangeBase _: return RangeBase.ValueProperty;
                default: return null;
            }
        }

        public static void BindProperty(FrameworkElement element, PropertyInfo property, Type modelType)
        {
            var writable = property.GetSetMethod() != null;
            if (property.PropertyType == typeof(Visibility))
            {
                SetBinding(element, UIElement.VisibilityProperty, property.Name, BindingMode.OneWay);
                return;
            }

            var target = GetDefaultProperty(element);
            if (target == null)
                return;

            if (target == ItemsControl.ItemsSourceProperty)
            {
                // Items written in XAML forbid an ItemsSource.
                if (((ItemsControl)element).Items.Count == 0)
                    SetBinding(element, target, property.Name, BindingMode.OneWay);
                if (element is Selector)
                    BindSelectedItem(element, property, modelType);
            }
            else if (target == ContentControl.ContentProperty)
            {
                var host = (ContentControl)element;
                if (host.ContentTemplate != null || host.ContentTemplateSelector != null)
                    SetBinding(element, target, property.Name, BindingMode.OneWay);
                else if (!IsSet(element, target) && !IsSet(element, View.ModelProperty))
                    SetBinding(element, ConventionContentProperty, property.Name, BindingMode.OneWay);
            }
            else if (target == TextBox.TextProperty)
            {
                if (!IsSet(element, target))
                    element.SetBinding(target, new Binding(property.Name)
                    {
                        Mode = writable ? BindingMode.TwoWay : BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        ValidatesOnDataErrors = typeof(IDataErrorInfo).IsAssignableFrom(modelType)
                    });
            }
            else
            {
                var twoWay = writable && (target == ToggleButton.IsCheckedProperty || target == RangeBase.ValueProperty);
                SetBinding(element, target, property.Name, twoWay ? BindingMode.TwoWay : BindingMode.OneWay);
            }
        }

        /// <summary>
        /// Binds SelectedItem to Selected&lt;Singular&gt; or Active&lt;Singular&gt; (Items: SelectedItem, ActiveItem), when
        /// such a property exists and can hold the list's items.
        /// </summary>
        private static void BindSelectedItem(FrameworkElement element, PropertyInfo items, Type modelType)
        {
            var itemType = items.PropertyType.GetInterfaces().Concat(new[] { items.PropertyType })
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0])
                .FirstOrDefault();

            var selected = Singulars(items.Name)
                .SelectMany(n => new[] { "Selected" + n, "Active" + n })
                .Select(n => ViewModelBinder.FindProperty(modelType, n))
                .FirstOrDefault(p => p != null && (itemType == null || p.PropertyType.IsAssignableFrom(itemType)));
            if (selected != null)
                SetBinding(element, Selector.SelectedItemProperty, selected.Name,
                    selected.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay);
        }

        private static IEnumerable<string> Singulars(string name)
        {
            if (name.EndsWith("ies"))
                yield return name.Substring(0, name.Length - 3) + "y";
            else if (name.EndsWith("s") && !name.EndsWith("ss"))
                yield return name.Substring(0, name.Length - 1);
            yield return name;
        }

        private static void SetBinding(FrameworkElement element, DependencyProperty target, string path, BindingMode mode)
        {
            if (!IsSet(element, target))
                element.SetBinding(target, new Binding(path) { Mode = mode });
        }

        private static void OnConventionContentChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            var host = (ContentControl)target;
            var value = args.NewValue;
            if (value == null || value is string || value.GetType().IsValueType || value is IEnumerable
                || ViewLocator.LocateTypeForModelType(value.GetType()) == null)
            {
                host.Content = value;
                return;
            }

            var view = ViewLocator.LocateForModel(value, host, null);
            ViewModelBinder.Bind(value, view, null);
            View.SetContentProperty(host, view);
        }
    }
}
