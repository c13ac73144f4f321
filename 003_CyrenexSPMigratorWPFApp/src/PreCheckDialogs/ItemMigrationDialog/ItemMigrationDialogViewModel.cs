using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.PreMigration;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ListCopyOptionsDialog;
using System;
using System.Windows;
using Resources_ = Cyrenex.SPMigrator.WPF.App.Properties.Resources;

namespace Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ItemMigrationDialog
{
    /// <summary>
    /// Asks which version histories to include in item checks and returns the choice in a
    /// PreCheckListCopyOptionsMessage.
    /// </summary>
    public class ItemMigrationDialogViewModel : DialogBase
    {
        #region Private members
        private bool isLimitEnabled;
        private bool isFolderVersionsEnabled;
        #endregion
        #region Public properties
        /// <summary>
        /// Gets or sets the pre check configuration.
        /// </summary>
        /// <value>
        /// The pre check configuration.
        /// </value>
        public PreCheckConfiguration PreCheckConfiguration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is limit enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is limit enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsLimitEnabled
        {
            get { return this.isLimitEnabled; }
            set
            {
                this.isLimitEnabled = value;
                NotifyOfPropertyChange("IsLimitEnabled");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is folder versions enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is folder versions enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsFolderVersionsEnabled
        {
            get { return this.isFolderVersionsEnabled; }
            set
            {
                this.isFolderVersionsEnabled = value;
                NotifyOfPropertyChange(() => IsFolderVersionsEnabled);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemMigrationDialogViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="parentId">The parent identifier.</param>
        /// <param name="actionType">Type of the action.</param>
        public ItemMigrationDialogViewModel(IEventAggregator eventAggregator, Guid parentId, ActionType actionType)
        {
            this.EventAggregator = eventAggregator;
            this.PreCheckConfiguration = new PreCheckConfiguration();
            // Item versions start checked; folder versions start unchecked.
            this.IsLimitEnabled = true;
            // The parent id is kept on the configuration, and Continue reuses it as the message's
            // ViewModelId.
            PreCheckConfiguration.ViewModelId = parentId;
            // Item permissions, existence and metadata are always checked here; the view offers no
            // way to turn them off.
            this.PreCheckConfiguration.CheckItemLvlPermissions = PreCheckConfiguration.CheckExistance = PreCheckConfiguration.CheckItemMetadata = true;
        }
        #endregion
        #region Commands

        /// <summary>
        /// ListCopyOptionsFor is never set here, so it keeps its default value in the message.
        /// </summary>
        public void Continue()
        {
            // The "Item versions" checkbox drives IsLimitEnabled, which is copied to
            // IsItemVersionsEnabled.
            this.PreCheckConfiguration.IsItemVersionsEnabled = this.IsLimitEnabled;
            this.PreCheckConfiguration.IsFolderVersionsEnabled = this.IsFolderVersionsEnabled;
            PreCheckListCopyOptionsMessage _event = new PreCheckListCopyOptionsMessage
            {
                ViewModelId = this.PreCheckConfiguration.ViewModelId,
                PreCheckConfiguration = this.PreCheckConfiguration
            };
            Proceed(_event);
        }
        #endregion
    }
}
