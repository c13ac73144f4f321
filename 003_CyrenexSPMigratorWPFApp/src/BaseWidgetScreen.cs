using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using System;

namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// The base of the content type mapping step (under this name): the run's factory and config,
    /// the parent screen it reports to, and its busy and error state. Unlike the Teams wizard
    /// steps' base it makes no site readers itself (the step names its own SPContentFactory).
    /// </summary>
    public class BaseWidgetScreen : Screen
    {
        private bool isBusy;
        private bool hasErrors;

        protected IEventAggregator EventAggregator { get; set; }
        protected IMigrationBaseFactory MigrationBaseFactory { get; set; }
        public MigrationConfigPackage MigrationConfig { get; set; }
        public Guid ParentViewModelId { get; set; }
        public int NextScreenNumber { get; set; }

        public bool IsBusy
        {
            get => isBusy;
            set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); }
        }

        public bool HasErrors
        {
            get => hasErrors;
            set { hasErrors = value; NotifyOfPropertyChange(() => HasErrors); }
        }

        private string searchText;
        private bool hasItems;

        /// <summary>The search box of a widget that lists things (the governance connections list).</summary>
        public string SearchText
        {
            get => searchText;
            set { searchText = value; NotifyOfPropertyChange(() => SearchText); }
        }

        /// <summary>Whether the widget's list shows anything.</summary>
        public bool HasItems
        {
            get => hasItems;
            set { hasItems = value; NotifyOfPropertyChange(() => HasItems); }
        }

        public BaseWidgetScreen(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, Guid parentId)
        {
            EventAggregator = eventAggregator;
            EventAggregator?.Subscribe(this);
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = migrationBaseFactory?.MigrationConfig;
            ParentViewModelId = parentId;
        }
    }
}
