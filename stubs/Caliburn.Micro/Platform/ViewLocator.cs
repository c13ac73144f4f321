// Stand-in for Caliburn.Micro 3.x ViewLocator: a view-aware model's view is the one already attached to it
// (ViewModelBinder.Bind), so a view model keeps its displayed view; otherwise the view is found by name
// (Namespace.NameViewModel -> Namespace.NameView) in the assemblies of AssemblySource, created, and its
// InitializeComponent called (by reflection, as Caliburn does, so that a view whose code-behind has no
// constructor calling it still loads its XAML).
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        /// <summary>
        /// The view attached to model, unless it is a window (a closed window cannot be shown again);
        /// else a new view for the model's type.
        /// </summary>
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            if (model is IViewAware viewAware && viewAware.GetView(context) is UIElement attached && !(attached is Window))
                return attached;

            var modelType = model.GetType();
            var viewType = LocateTypeForModelType(modelType);
            if (viewType == null)
                return new TextBlock { Text = "Cannot find view for " + modelType + "." };

            var view = (UIElement)Activator.CreateInstance(viewType);
            InitializeComponent(view);
            return view;
        }

        /// <summary>The view type (a UIElement) named after the model type, or null when no assembly holds one.</summary>
        public static Type LocateTypeForModelType(Type modelType)
        {
            var viewName = modelType.FullName.EndsWith("ViewModel")
                ? modelType.FullName.Substring(0, modelType.FullName.Length - "Model".Length)
                : modelType.FullName + "View";

            return AssemblySource.Instance.Concat(new[] { modelType.Assembly })
                .Select(a => a.GetType(viewName))
                .FirstOrDefault(t => t != null && typeof(UIElement).IsAssignableFrom(t));
        }

        /// <summary>Calls the element's public InitializeComponent(), if it has one; XAML's generated one loads only once.</summary>
        private static void InitializeComponent(object element)
        {
            element.GetType().GetMethod("InitializeComponent", Type.EmptyTypes)?.Invoke(element, null);
        }
    }
}
