/*
 * Base Caliburn.Micro screen for scheduled-migration settings that builds its working state from a
 * list of scheduled items. The constructor deserializes the first item's stored JSON into a
 * MigrationConfigPackage and gives it a fresh id and logger. It then opens a child Autofac scope
 * around that config and resolves the migration factory from the scope. Bindable properties raise
 * change notifications for the view, the visibility fields start Collapsed, and the screen
 * subscribes to the shared event aggregator.
 */
using AutoMapper;
using Autofac;
using Caliburn.Micro;
using DocumentFormat.OpenXml.Drawing.Charts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.Teams;
using Cyrenex.SPMigrator.Turbo.Models;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Task = System.Threading.Tasks.Task;
namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    public class SettingsBaseScreen : Screen
    {

        /// <summary>
        /// Resolved from the config's child scope in the constructor, so the factory is built
        /// against this screen's config rather than the root container's registrations.
        /// </summary>
        protected IMigrationBaseFactory MigrationBaseFactory
        {
            get;
            set;
        }

        private WizardInfoViewModel wizardInfoViewModel;
        public WizardInfoViewModel WizardInfoViewModel
        {
            get { return wizardInfoViewModel; }
            set { wizardInfoViewModel = value; NotifyOfPropertyChange(() => WizardInfoViewModel); }
        }

        private bool isBusy;

        public bool IsBusy
        {
            get { return isBusy; }
            set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); }
        }

        /// <summary>
        /// A new Guid per screen instance; the constructor copies it into MigrationConfig.Id and
        /// into the SKLogger, so the config and its logger share one id.
        /// </summary>
        public Guid ViewModelId
        {
            get;
            set;
        }

        MappingsViewModel mappingsViewModel;

        public MappingsViewModel MappingsViewModel
        {
            get { return mappingsViewModel; }
            set { mappingsViewModel = value; NotifyOfPropertyChange(() => MappingsViewModel); }
        }

        Visibility mappingsViewModelVisibility = Visibility.Collapsed;

        public Visibility MappingsViewModelVisibility
        {
            get { return mappingsViewModelVisibility; }
            set { mappingsViewModelVisibility = value; NotifyOfPropertyChange(() => MappingsViewModelVisibility); }
        }

        public MigrationConfigPackage MigrationConfig
        {
            get;
            set;
        }

        GlobalSettingsViewModel gobalSettingsViewModel;

        public GlobalSettingsViewModel GobalSettingsViewModel
        {
            get { return gobalSettingsViewModel; }
            set
            {
                gobalSettingsViewModel = value;
                NotifyOfPropertyChange(() => GobalSettingsViewModel);
            }
        }


        Visibility gobalSettingsViewModelVisibility = Visibility.Collapsed;

        public Visibility GobalSettingsViewModelVisibility
        {
            get { return gobalSettingsViewModelVisibility; }
            set { gobalSettingsViewModelVisibility = value; NotifyOfPropertyChange(() => GobalSettingsViewModelVisibility); }
        }

        /// <summary>
        /// Starts at 1; here it is only stored and announced, and no code in this class reads it.
        /// </summary>
        int currentScreenNumber = 1;

        public int CurrentScreenNumber
        {
            get { return currentScreenNumber; }
            set
            {
                currentScreenNumber = value;
                NotifyOfPropertyChange(() => CurrentScreenNumber);
            }
        }
        protected IEventAggregator EventAggregator
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor reads only element 0. An empty list makes that indexing throw
        /// ArgumentOutOfRangeException, and a null list throws NullReferenceException.
        /// </summary>
        List<ScheduledItem> scheduledItems;

        public List<ScheduledItem> ScheduledItems
        {
            get { return scheduledItems; }
            set { scheduledItems = value; NotifyOfPropertyChange(() => ScheduledItems); }
        }

        /// <summary>
        /// Set once in the constructor from whether the Azure connection manager returns a non-null
        /// connection; nothing in this class refreshes it later.
        /// </summary>
        bool hasAzureConection;

        public bool HasAzureConection
        {
            get { return hasAzureConection; }
            set { hasAzureConection = value; NotifyOfPropertyChange(() => HasAzureConection); }
        }

        protected Guid ParentId
        {
            get;
            set;
        }

        /// <summary>
        /// The default builds an SPDataProvider from the connection, site URL and factory; being a
        /// protected field, a derived class can assign a different delegate that returns another
        /// ISPDataProvider.
        /// </summary>
        protected Func<Connection, string, IMigrationBaseFactory, ISPDataProvider> SPContentFactory = (connection, siteurl, migrationBaseFactory) =>
        {
            return new SPDataProvider(connection, siteurl, migrationBaseFactory);
        };

        private Visibility reviewScreenVisibility = Visibility.Collapsed;
        public Visibility ReviewScreenVisibility
        {
            get { return reviewScreenVisibility; }
            set
            {
                reviewScreenVisibility = value;
                NotifyOfPropertyChange(() => ReviewScreenVisibility);
            }
        }
        /// <summary>
        /// Order matters here: ScheduledItems must be set before its first element is read, and the
        /// scope must exist before the factory is resolved from it.
        /// </summary>
        public SettingsBaseScreen(List<ScheduledItem> scheduledItem, Guid parentId)
        {

            ViewModelId = Guid.NewGuid();
            ParentId = parentId;
            ScheduledItems = scheduledItem;
            EventAggregator = IoC.Get<IEventAggregator>();
            // Subscription happens at construction, so this instance is registered with the
            // aggregator even before the screen is activated.
            EventAggregator.Subscribe(this);

            // Only the first scheduled item's MigrationConfig JSON is used, even when several
            // items are passed. JSON text "null" would give a null config, and the Scope
            // assignment below would then throw.
            MigrationConfig = JsonConvert.DeserializeObject<MigrationConfigPackage>(ScheduledItems[0].MigrationConfig);

            var container = IoC.Get<ILifetimeScope>();

            // The child scope registers this config instance both as its own type and as
            // CyrenexBaseConfig, plus a new TurboPackage. Services resolved from Scope then
            // receive this screen's config. This must run before the Resolve call below.
            MigrationConfig.Scope = container.BeginLifetimeScope(bulider =>
            {
                bulider.RegisterInstance(MigrationConfig);
                bulider.RegisterInstance(MigrationConfig).As<CyrenexBaseConfig>();
                bulider.RegisterInstance(new TurboPackage());
            });

            // Id and Logger are set after the scope is built, but the scope holds this same
            // instance, so services resolved from it later still see these values.
            MigrationConfig.Id = ViewModelId;

            MigrationConfig.Logger = new SKLogger(ViewModelId);

            // Goes through the CyrenexBaseConfig cast to reach Scope, so the factory comes from
            // the child scope and receives this config.
            MigrationBaseFactory = ((CyrenexBaseConfig)MigrationConfig).Scope.Resolve<IMigrationBaseFactory>();
            LoadAzureConnection();

        }

        private void LoadAzureConnection()
        {
            // Uses the global IoC container, not the config's child scope; a null connection
            // leaves HasAzureConection false.
            HasAzureConection = IoC.Get<Cyrenex.SPMigrator.Services.Connections.IAzureConnectionManager>().GetConnection() != null;
        }

    }
}
