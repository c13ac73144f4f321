// Stand-in for Caliburn.Micro 3.x BootstrapperBase: when the application starts it points IoC at the
// container the subclass configures, and the subclass shows its root view model with DisplayRootViewFor.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private bool isInitialized;

        protected Application Application { get; private set; }

        /// <summary>Runs once: sets the platform, the view assembly and IoC, configures, and hooks the application's start.</summary>
        public void Initialize()
        {
            if (isInitialized)
                return;
            isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            AssemblySource.Instance.Add(GetType().Assembly);

            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;

            Application = Application.Current;
            if (Application != null)
            {
                Application.Startup += OnStartup;
            }

            Configure();
        }

        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected void DisplayRootViewFor(Type viewModelType, IDictionary<string, object> settings = null)
        {
            IoC.Get<IWindowManager>().ShowWindow(IoC.GetInstance(viewModelType, null), null, settings);
        }

        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            DisplayRootViewFor(typeof(TViewModel), settings);
        }
    }
}
