using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using System;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// Dialog that hosts the CAML query editor and returns the query it builds.
    /// </summary>
    public class QueryBuilderViewModel : DialogBase, IHandle<OverlayMessage>
    {
        /// <summary>
        /// The input data package
        /// </summary>
        private ContentMigrationInputPackage InputDataPackage { get; set; }

        private CAMLQueryViewModel camlQueryView;
        /// <summary>
        /// Gets or sets the caml query model.
        /// </summary>
        /// <value>
        /// The caml query model.
        /// </value>
        public CAMLQueryViewModel CAMLQueryView
        {
            get { return camlQueryView; }
            set { camlQueryView = value; NotifyOfPropertyChange(() => CAMLQueryView); }
        }

        private bool isOverlayVisible;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is overlay visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is overlay visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsOverlayVisible
        {
            get { return isOverlayVisible; }
            set { isOverlayVisible = value; NotifyOfPropertyChange(() => IsOverlayVisible); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryBuilderViewModel"/> class.
        /// </summary>
        /// <param name="migrationBaseFactory">The migration base factory.</param>
        /// <param name="inputPackage">The input package.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public QueryBuilderViewModel(Services.Factory.IMigrationBaseFactory migrationBaseFactory,
                                     ContentMigrationInputPackage inputPackage,
                                     IEventAggregator eventAggregator)
        {
            // Busy is shown while the child view model is built, then cleared.
            IsBusy = true;

            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = MigrationBaseFactory.MigrationConfig;

            EventAggregator = eventAggregator;
            // Subscribing here is what lets Handle receive OverlayMessage.
            EventAggregator.Subscribe(this);
            InputDataPackage = inputPackage;

            // Query options are hidden in this dialog.
            this.CAMLQueryView = new CAMLQueryViewModel(MigrationBaseFactory, InputDataPackage, EventAggregator)
            {
                IsQueryOptionsVisible = false
            };

            IsBusy = false;
        }

        /// <summary>
        /// Sends the query.
        /// </summary>
        public void SendQuery()
        {
            // Empty inputs are cleared first, so QueryOutput is read after the cleanup.
            CAMLQueryView.ClearEmptyInputs();

            Proceed(CAMLQueryView.QueryOutput);
        }

        /// <summary>
        /// Handles the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Handle(OverlayMessage message)
        {
            // Mirrors the overlay state sent by other view models.
            IsOverlayVisible = message.IsOverlayVisible;
        }
    }
}
