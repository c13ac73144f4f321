/*
 * Serves as a Caliburn.Micro base screen for widget controls. It exposes search, item, error and
 * busy flags that raise change notifications for binding. The constructor subscribes the screen to
 * the event aggregator and takes the migration config from the factory. Derived screens report
 * busy state to their parent through SetBusy, which publishes a BusyMessage tagged with the
 * parent's id.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    public class BaseWidgetScreen : Screen
    {
        private string searchText;
        private bool hasItems;
        private bool hasErrors;
        private bool isBusy;

        protected IEventAggregator EventAggregator { get; set; }
        public Guid ParentViewModelId { get; set; }
        public MigrationConfigPackage MigrationConfig { get; set; }
        protected IMigrationBaseFactory MigrationBaseFactory { get; set; }

        protected bool IsExceptionOccured { get; set; }

        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                NotifyOfPropertyChange(() => SearchText);
            }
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

        public bool HasErrors
        {
            get => hasErrors;
            set
            {
                hasErrors = value;
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public int NextScreenNumber { get; set; }
        /// <summary>
        /// Derived screens create SharePoint data providers through this delegate rather than
        /// constructing SPDataProvider directly, so assigning a different delegate changes what
        /// they receive.
        /// </summary>
        protected Func<Connection, string, IMigrationBaseFactory, ISPDataProvider> SPContentFactory = (Connection connection, string siteurl, IMigrationBaseFactory a) => new SPDataProvider(connection, siteurl, a);

        public BaseWidgetScreen(
            IEventAggregator eventAggregator,
            IMigrationBaseFactory migrationBaseFactory,
            Guid parentId)
        {
            EventAggregator = eventAggregator;
            // Subscribing lets this screen receive messages published on the aggregator. The
            // null-conditional call lets construction succeed without an aggregator, in which case
            // nothing is subscribed.
            EventAggregator?.Subscribe(this);
            MigrationBaseFactory = migrationBaseFactory;
            // The config is read once here. It stays null when no factory is given, and a later
            // replacement of the factory's MigrationConfig object is not seen by this property.
            MigrationConfig = migrationBaseFactory?.MigrationConfig;
            ParentViewModelId = parentId;
        }

        protected void SetBusy(bool isBusy = true, string msg = "")
        {
            // ParentViewModelId lets the receiving parent tell which screen's busy state this is.
            // Calling SetBusy(false) reports that the work has ended.
            EventAggregator.PublishOnUIThread(new BusyMessage() { ViewModelId = ParentViewModelId, IsBusy = isBusy, Message = msg });
        }
    }
}
