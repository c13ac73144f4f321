// Stand-in for Caliburn.Micro 3.x ViewLocator: finds a view model's view by name
// (Namespace.NameViewModel -> Namespace.NameView) in the assemblies of AssemblySource and creates it.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            var modelType = model.GetType();
            var viewType = LocateTypeForModelType(modelType);

            return viewType != null
                ? (UIElement)Activator.CreateInstance(viewType)
                : new TextBlock { Text = "Cannot find view for " + modelType + "." };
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
    }
}
