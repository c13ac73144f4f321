using System;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Base of the explorers a screen shows on one of its sides (SharePoint site items and
    /// workflows, the file system, cloud drives, Alfresco, a database server): the screen that
    /// owns it (ParentViewModelId), the side it stands on, the run's factory and configuration,
    /// and the busy, error and search state every explorer shows.
    /// </summary>
    public abstract class ExplorerViewBase : Screen
    {
        private bool isBusy;
        private bool hasErrors;
        private string searchText;

        protected ExplorerViewBase()
        {
            ViewModelId = Guid.NewGuid();
        }

        protected ExplorerViewBase(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, ExplorerPosition position, Guid parentViewModelId)
            : this()
        {
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = migrationBaseFactory?.MigrationConfig;
            EventAggregator = eventAggregator;
            Position = position;
            ParentViewModelId = parentViewModelId;
        }

        protected ExplorerViewBase(IEventAggregator eventAggregator, ExplorerPosition position, Guid parentViewModelId, MigrationConfigPackage migrationConfig)
            : this()
        {
            EventAggregator = eventAggregator;
            Position = position;
            ParentViewModelId = parentViewModelId;
            MigrationConfig = migrationConfig;
        }

        /// <summary>Identifies this explorer in the dialogs and messages it starts.</summary>
        public Guid ViewModelId { get; }

        /// <summary>The screen that shows this explorer; messages for another screen are not this explorer's.</summary>
        public Guid ParentViewModelId { get; set; }

        public ExplorerPosition Position { get; set; }

        protected IEventAggregator EventAggregator { get; set; }

        protected IMigrationBaseFactory MigrationBaseFactory { get; set; }

        public MigrationConfigPackage MigrationConfig { get; set; }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool HasErrors
        {
            get => hasErrors;
            set
            {
                hasErrors = value;
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        private bool hasItems;
        private bool isSearchEnabled = true;
        private string noItemsText;

        /// <summary>Whether the explorer has items to show; when not, it shows NoItemsText.</summary>
        public bool HasItems
        {
            get => hasItems;
            set
            {
                hasItems = value;
                NotifyOfPropertyChange(() => HasItems);
            }
        }

        /// <summary>What the explorer says in place of an empty list (nothing found, or the error that stopped the load).</summary>
        public string NoItemsText
        {
            get => noItemsText;
            set
            {
                noItemsText = value;
                NotifyOfPropertyChange(() => NoItemsText);
            }
        }

        public bool IsSearchEnabled
        {
            get => isSearchEnabled;
            set
            {
                isSearchEnabled = value;
                NotifyOfPropertyChange(() => IsSearchEnabled);
            }
        }

        /// <summary>The text the explorer's search box holds; Search filters the items by it.</summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                NotifyOfPropertyChange(() => SearchText);
            }
        }

        /// <summary>Filters the explorer's items by SearchText; an explorer without a search shows them all.</summary>
        public virtual void Search()
        {
        }
    }
}
