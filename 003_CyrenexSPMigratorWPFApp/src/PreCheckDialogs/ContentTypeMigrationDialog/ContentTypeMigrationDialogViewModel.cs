/*
 * Collects pre-check options for a content-type migration and passes them on through the shared
 * dialog flow. The constructor stores the event aggregator and the ListCopyOptionsFor value. It
 * also builds a PreCheckConfiguration tied to the parent id, with site columns switched on.
 * Continue wraps that configuration, the id and the stored ListCopyOptionsFor in a
 * PreCheckListCopyOptionsMessage and hands it to the inherited Proceed.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.PreMigration;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ListCopyOptionsDialog;
using System;
using System.Windows;
using IISM = Cyrenex.SPMigrator.SKModels;


namespace Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ContentTypeMigrationDialog
{
    public class ContentTypeMigrationDialogViewModel : DialogBase
    {
        #region Private members
        /// <summary>
        /// Set once by the constructor and copied unchanged into the message by Continue.
        /// </summary>
        private IISM.ListCopyOptionsFor ListCopyOptionsFor { get; set; }
        #endregion
        #region Public properties

        /// <summary>
        /// Gets or sets the pre check configuration.
        /// </summary>
        /// <value>
        /// The pre check configuration.
        /// </value>
        public PreCheckConfiguration PreCheckConfiguration { get; set; }
        #endregion
        #region Constructor
        public ContentTypeMigrationDialogViewModel(IEventAggregator eventAggregator, Guid parentId, IISM.ListCopyOptionsFor listCopyOptionsFor)
        {
            this.EventAggregator = eventAggregator;
            this.ListCopyOptionsFor = listCopyOptionsFor;
            // Continue reads ViewModelId back from this object, so the parent id reaches the
            // message only through the configuration.
            this.PreCheckConfiguration = new PreCheckConfiguration { ViewModelId = parentId, IsSiteColumns = true };
        }
        #endregion
        #region Commands

        public void Continue()
        {
            var _event = new PreCheckListCopyOptionsMessage
            {
                ViewModelId = this.PreCheckConfiguration.ViewModelId,
                PreCheckConfiguration = this.PreCheckConfiguration,
                ListCopyOptionsFor = this.ListCopyOptionsFor
            };
            Proceed(_event);
        }
        #endregion
    }

}
