using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.NotificationManager;
using Cyrenex.SPMigrator.Services.Registration;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// The program's start: builds the Autofac container, runs the AutoMapper maps, shows the
    /// left-nav shell, applies the licence and opens the Migration screen the shell highlights.
    /// </summary>
    public partial class AppBootstrapper : BootstrapperBase
    {
        private IContainer _container;

        public AppBootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            var builder = new ContainerBuilder();

            // The services, connectors and managers the screens take in their constructors or get
            // from IMigrationBaseFactory, each under the interfaces it implements.
            builder.RegisterAssemblyTypes(typeof(ILicensingService).Assembly).AsImplementedInterfaces();
            // Resolved in the lifetime scope of each run, where the run's MigrationConfigPackage is registered.
            builder.RegisterType<MigrationBaseFactory>().As<IMigrationBaseFactory>();
            // Screens that are no run (the Settings screen) get a configuration of their own.
            builder.RegisterType<Cyrenex.SPMigrator.Helper.Migration.MigrationConfigPackage>().AsSelf();
            builder.RegisterType<NotificationHistoryManager>().As<INotificationHistoryManager>().SingleInstance();
            builder.RegisterType<LicensingService>().As<ILicensingService>().SingleInstance();
            // One store for the program: its lock keeps the tabs' report writes apart.
            builder.RegisterType<MigrationHistoryManager>().As<IMigrationHistoryManager>().SingleInstance();
            // The connectors and migration services as a run uses them (later registrations win).
            builder.RegisterModule<MigrationServicesModule>();
            // Connections made without saving last for the program's run: one store for every picker.
            builder.RegisterType<Services.Connections.TemporaryConnectionManager>().As<Services.Connections.ITemporaryConnectionManager>().SingleInstance();
            builder.RegisterType<Services.Connections.TemporaryAlfrescoConnectionManager>().As<Services.Connections.ITemporaryAlfrescoConnectionManager>().SingleInstance();
            builder.RegisterType<Services.Connections.TemporaryMicrosoftConnectionManager>().As<Services.Connections.ITemporaryMicrosoftConnectionManager>().SingleInstance();
            // Loads the children of a node of the SharePoint resource trees; the screen sets its run's factory and configuration.
            builder.RegisterType<ResourceExplorerBase.ResourceExplorerBase>().As<ResourceExplorerBase.IResourceExplorerBase>();
            // The file system mapping dialogs' saved source columns: one store (one lock) for the program.
            builder.RegisterType<Services.Extensions.FileSystemMappingManager>().As<Services.Extensions.IFileSystemMappingManager>().SingleInstance();
            // The mapping dialogs read a picked workbook's header, .xls or .xlsx alike.
            builder.RegisterType<Cyrenex.SPMigrator.Helper.ExcelUtility.NPOIExcelManager>().As<Cyrenex.SPMigrator.Helper.ExcelUtility.IExcelManager>();

            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            builder.RegisterType<AppWindowManager>().As<IWindowManager>().SingleInstance();
            // Shows every metro dialog and modal popup over the main window.
            builder.RegisterType<MetroDialogManager.MetroDialogManager>().As<MetroDialogManager.IMetroDialogManager>().SingleInstance();
            // Toasts over the main window; built on first use, once that window is open.
            builder.RegisterType<ToastNotfications.NotificationManager.NotificationManager>().As<ToastNotfications.NotificationManager.INotificationManager>().SingleInstance();

            // Every view model, a new one each time it is asked for; the shell and its conductor
            // are one for the program.
            builder.RegisterAssemblyTypes(typeof(AppBootstrapper).Assembly)
                .Where(t => t.Name.EndsWith("ViewModel") && !t.IsAbstract)
                .AsSelf();
            builder.RegisterType<LeftNavShellViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<MenuConductor>().AsSelf().SingleInstance();
            // The Migration menu's tab host is one: its home tab opens the task tabs in that same host.
            builder.RegisterType<MigrateContent.MigrationItemsViewModel>().AsSelf().SingleInstance();
            // So is the Teams menu's: its home tab opens the Teams and Slack wizards in that same host.
            builder.RegisterType<Teams.TeamsItemsViewModel>().AsSelf().SingleInstance();
            RegisterScheduling(builder);
            RegisterGovernanceScheduler(builder);

            _container = builder.Build();
        }

        protected override object GetInstance(Type service, string key)
        {
            return string.IsNullOrEmpty(key) ? _container.Resolve(service) : _container.ResolveNamed(key, service);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return ((IEnumerable<object>)_container.Resolve(typeof(IEnumerable<>).MakeGenericType(service))).ToList();
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            InitializeMappings();

            // The conductor subscribes before any menu is published.
            var conductor = _container.Resolve<MenuConductor>();
            DisplayRootViewFor<LeftNavShellViewModel>();
            JoinMainWindow();

            ApplyLicense();
            StartScheduling();
            StartGovernanceScheduler();
            conductor.Handle(MigratorMenu.Migration);
        }

        /// <summary>
        /// Stores (for screens made later) and publishes the licence the licensing service grants; the shell and the screens switch
        /// their licensed modules on or off from its packages.
        /// </summary>
        private void ApplyLicense()
        {
            var license = _container.Resolve<ILicensingService>().LicenseObject();
            MigratorClientContext.Current.LicenseInfo = license;
            _container.Resolve<IEventAggregator>().PublishOnUIThread(license);
        }

        /// <summary>
        /// Runs AutoMapperBootstrapper.Initialize (AppBootstrapper.Mappings.cs) while that file is in the build.
        /// </summary>
        partial void InitializeMappings();

        /// <summary>
        /// The scheduling section's one tab host, made at the start so that due jobs run without the
        /// section being opened (AppBootstrapper.Scheduling.cs, while that file is in the build).
        /// </summary>
        partial void RegisterScheduling(ContainerBuilder builder);

        partial void StartScheduling();

        /// <summary>The governance data-collection scheduler, one for the program (AppBootstrapper.Governance.cs).</summary>
        partial void RegisterGovernanceScheduler(ContainerBuilder builder);

        partial void StartGovernanceScheduler();
    }
}
