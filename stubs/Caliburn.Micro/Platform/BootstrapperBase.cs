// Stand-in for Caliburn.Micro 3.x BootstrapperBase: when the application starts it points IoC at the
// container the subclass configures, and the subclass shows its root view model with DisplayRootViewFor.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private bool isInitialized;

        protected Application Application { get; private set; }

        /// <summary>Runs once: sets the platform, the view assemblies and IoC, configures, and hooks the application's start and exit.</summary>
        public void Initialize()
        {
            if (isInitialized)
                return;
            isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            AssemblySource.Instance.AddRange(SelectAssemblies());

            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;

            Application = Application.Current;
            if (Application != null)
            {
                Application.Startup += OnStartup;
                Application.Exit += OnExit;
                Application.DispatcherUnhandledException += (s, e) => OnUnhandledException(s, e);
            }

            Configure();
        }

        protected virtual void Configure()
        {
        }

        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected virtual void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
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
