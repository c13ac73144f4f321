/*
 * Hosts one CAML query designer tab for a single connection. The constructor creates a per-tab
 * config and logger that share a new Guid, opens a child Autofac scope holding them, resolves the
 * migration factory from that scope, subscribes to the event aggregator and hands the config and
 * factory to the resource explorer base. Setting Connection afterwards builds the source explorer,
 * whose nodes load their children through that base. Selecting a list or document library in the
 * explorer builds and initializes a CAMLQueryViewModel and shows it. OverlayMessages arriving
 * through the aggregator toggle the overlay flag.
 */
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Controls;
using System;
using System.Windows;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Turbo.Models;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using System.ComponentModel;
using Resource = Cyrenex.SPMigrator.SKModels.Resource;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// OverlayMessage
    /// </summary>
    public class OverlayMessage : PropertyChangedBase
    {
        #region - Variables
        /// <summary>
        /// Backing field for the flag that the message carries to its receivers.
        /// </summary>
        private bool isOverlayVisible;
        #endregion - Variables

        #region - Properties
        #region - IsOverlayVisible
        /// <summary>
        /// The setter raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool IsOverlayVisible
        {
            get { return isOverlayVisible; }
            set
            {
                isOverlayVisible = value;
                NotifyOfPropertyChange(() => IsOverlayVisible);
            }
        }
        #endregion - IsOverlayVisible
        #endregion - Properties
    }
    /// <summary>
    /// Receives OverlayMessage through the aggregator subscription made in the constructor.
    /// </summary>
    public class CAMLQueryDesignerViewModel : Screen, IHandle<OverlayMessage>
    {
        #region - Variables
        private ResourceExplorerViewModel resourceExplorer;
        private Connection connection;
        private bool hasItems;
        private bool isOverlayVisible;
        private CAMLQueryViewModel cAMLQueryViewModel;
        private Visibility showCAMLQueryView;
        #endregion - Variables

        #region - Properties
        /// <summary>
        /// One Guid is shared by the config Id, the logger and the source explorer, so all three
        /// refer to this tab.
        /// </summary>
        private Guid ViewModelId { get; set; }
        private IEventAggregator EventAggregator { get; set; }
        private MigrationConfigPackage MigrationConfig { get; set; }
        private TurboPackage TurboPackage { get; set; }
        private IMigrationBaseFactory MigrationBaseFactory { get; set; }
        private ISKLogger Logger { get; set; }
        public ResourceExplorerViewModel ResourceExplorer
        {
            get { return resourceExplorer; }
            set { resourceExplorer = value; NotifyOfPropertyChange(() => ResourceExplorer); }
        }
        public Connection Connection
        {
            get { return connection; }
            set
            {
                connection = value;
                // The explorer is rebuilt before Connection is announced. Each non-null assignment
                // creates a new explorer and attaches a new handler, while a null assignment keeps
                // the old explorer.
                LoadSourceContent();
                NotifyOfPropertyChange(() => Connection);
            }
        }
        public override string DisplayName
        {
            // The tab header text comes from the connection's site name.
            get { return Connection.SiteName; }
        }
        public bool HasItems
        {
            get => hasItems;
            set
            {
                hasItems = value;
                NotifyOfPropertyChange(() => HasItems);
            }
        }
        public bool IsOverlayVisible
        {
            get => isOverlayVisible;
            set
            {
                isOverlayVisible = value;
                NotifyOfPropertyChange(() => IsOverlayVisible);
            }
        }
        /// <summary>
        /// Provides LoadChildren, which the explorer calls to expand nodes; the constructor sets
        /// its config and factory first.
        /// </summary>
        protected IResourceExplorerBase ResourceExplorerBase
        {
            get; set;
        }
        public CAMLQueryViewModel CAMLQueryViewModel
        {
            get { return cAMLQueryViewModel; }
            set
            {
                cAMLQueryViewModel = value;
                NotifyOfPropertyChange(() => CAMLQueryViewModel);
            }
        }
        public Visibility ShowCAMLQueryView
        {
            get => showCAMLQueryView;
            set
            {
                showCAMLQueryView = value;
                NotifyOfPropertyChange(() => ShowCAMLQueryView);
            }
        }
        private ContentMigrationInputPackage InputDataPackage { get; set; }

        #endregion - Properties

        #region - Constructor
        /// <summary>
        /// To Initialize CAMLQueryDesignerViewModel
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="resourceExplorerBase"></param>
        public CAMLQueryDesignerViewModel(ILifetimeScope scope, IEventAggregator eventAggregator, IResourceExplorerBase resourceExplorerBase)
        {
            MigrationConfig = new MigrationConfigPackage();
            TurboPackage = new TurboPackage();
            // The chained assignment gives the config and ViewModelId the same new Guid before the
            // logger is built from it.
            MigrationConfig.Id = ViewModelId = Guid.NewGuid();
            Logger = new SKLogger(ViewModelId);
            MigrationConfig.Logger = Logger;
            // The child scope registers this tab's config, once as itself and once as
            // CyrenexBaseConfig, plus its TurboPackage. Anything resolved from this scope gets
            // this tab's instances rather than another tab's.
            MigrationConfig.Scope = scope.BeginLifetimeScope(bulider =>
            {
                bulider.RegisterInstance(MigrationConfig);
                bulider.RegisterInstance(MigrationConfig).As<CyrenexBaseConfig>();
                bulider.RegisterInstance(TurboPackage);
            });
            // Resolving from the child scope makes the factory receive this tab's config and
            // TurboPackage.
            MigrationBaseFactory = MigrationConfig.Scope.Resolve<IMigrationBaseFactory>();
            EventAggregator = eventAggregator;
            // Without this subscription, Handle(OverlayMessage) would never run.
            EventAggregator.Subscribe(this);
            // The base gets this tab's config and factory so that child loading runs against this
            // tab's scope.
            resourceExplorerBase.MigrationConfig = MigrationConfig;
            resourceExplorerBase.MigrationBaseFactory = MigrationBaseFactory;
            ResourceExplorerBase = resourceExplorerBase;
        }
        #endregion - Constructor

        #region - Methods
        #region - LoadSourceContent

        /// <summary>
        /// To LoadSourceContent
        /// </summary>
        public void LoadSourceContent()
        {
            // With no connection, nothing is built and HasItems keeps its current value.
            if (Connection != null)
            {
                // The lambda reads the Connection property each time a node expands, so it uses
                // the connection current at that moment.
                ResourceExplorer = new ResourceExplorerViewModel(MigrationBaseFactory,
                (Cyrenex.SPMigrator.SKModels.Resource input) => ResourceExplorerBase.LoadChildren(input, Connection, true),
                Connection.SiteUrl, EventAggregator, Connection, ResourceExplorerType.Source, ExplorerPosition.Left, this.ViewModelId);
                ResourceExplorer.IsSearchVisible = false;
                HasItems = true;
                // The designer follows only this explorer's property changes.
                ResourceExplorer.PropertyChanged += SourceExplorerEventReciever;
            }
        }
        #endregion - LoadSourceContent

        #endregion - Methods


        #region - Events Recievers
        /// <summary>
        /// Runs when the explorer's selected resource changes. The designer is rebuilt only when the
        /// selection is a list or document library; any other selected node hides it.
        /// </summary>
        private async void SourceExplorerEventReciever(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to SelectedResource are handled; every other property change is
            // ignored.
            if (e.PropertyName != nameof(ResourceExplorerViewModel.SelectedResource))
                return;
            // Clearing the selection leaves the current designer and its visibility as they are.
            if (ResourceExplorer.SelectedResource != null)
            {
                var selectedList = ResourceExplorer.SelectedResource.Resource;
                if (selectedList != null && (selectedList.NodeType == SharePointSiteObject.List || selectedList.NodeType == SharePointSiteObject.DocumentLibrary))
                {
                    HasItems = true;
                    // The source connection is set on the factory's config before the query view
                    // model is built from that factory.
                    MigrationBaseFactory.MigrationConfig.SourceConnection = Connection;
                    var inputPackage = new ContentMigrationInputPackage
                    {
                        SourceConnetion = Connection,
                        SourceList = selectedList
                    };
                    MigrationConfig.MigrationModule = MigrationModule.CAMLQueryBuilder;
                    // Every qualifying selection replaces the previous designer with a new one
                    // that has the Proceed button hidden.
                    CAMLQueryViewModel = new CAMLQueryViewModel(MigrationBaseFactory, inputPackage, EventAggregator) { IsProceedVisible = false };
                    // The view is made visible only after Initialize completes, so the user never
                    // sees an uninitialized designer.
                    await CAMLQueryViewModel.Initialize();

                    ShowCAMLQueryView = Visibility.Visible;
                }
                else
                    ShowCAMLQueryView = Visibility.Collapsed;
            }

        }
        #endregion - Events Recievers

        #region - Handlers
        /// <summary>
        /// Handle of OverlayMessage
        /// </summary>
        /// <param name="message"></param>
        public void Handle(OverlayMessage message)
        {
            // Copies the published flag, so any publisher on the shared aggregator can show or
            // hide this tab's overlay.
            IsOverlayVisible = message.IsOverlayVisible;
        }
        #endregion - Handlers
    }
}
