/*
 * Runs the home tab of the query builder. It offers a connection dropdown scoped to the CAML query
 * builder and clears any SharePoint 2007 connection the user picks, showing a warning.
 * StartCamlQueryBuilder publishes a StartCAMLQueryBuilderMessage for the chosen connection, and
 * ItemsViewModel handles that message by opening or reusing a designer tab.
 */
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Common.ViewModels;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    public class HomeViewModel : BaseHomeViewModel
    {
        #region + Properties

        /// <summary>
        /// Set while the warning dialog is open, so repeated selections do not stack more dialogs.
        /// </summary>
        private bool isPopupOpened { get; set; } 
        #endregion + Properties
        #region + Constructor
        /// <summary>
        /// To initialize HomeViewModel
        /// </summary>
        public HomeViewModel(ILifetimeScope scope, IEventAggregator eventAggregator, IConnectionManager connectionsManager, ITemporaryConnectionManager temporaryConnectionManager, IMetroDialogManager dialogManager) : base(scope, eventAggregator, connectionsManager, temporaryConnectionManager, dialogManager, false)
        {
            // The trailing string is the dropdown's placeholder text.
            ConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.CAMLQueryBuilder, eventAggregator, ViewModelId, "Select connection");
            ConnectionExplorer.ConnectionSelected += ConnectionSelected;
        }
        #endregion + Constructor
        #region + Methods
        #region + Public

        #region + StartCamlQueryBuilder
        /// <summary>
        /// To Start CAML Query Builder
        /// </summary>
        public void StartCamlQueryBuilder()
        {
            // Checking Connection
            if (ConnectionExplorer.Connection != null)
                // Publish Message 
                EventAggregator.PublishOnCurrentThread(new StartCAMLQueryBuilderMessage(ConnectionExplorer.Connection));
        }
        #endregion + StartCamlQueryBuilder
        #region + ConnectionSelected
        /// <summary>
        /// ConnectionSelected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ConnectionSelected(object sender, EventArgs e)
        {
            // Only SharePoint 2007 connections are rejected. Any other selection, or no selection,
            // returns without action.
            if (ConnectionExplorer.Connection != null && ConnectionExplorer.Connection.SPVersion == SharePointVersion.LegacySP2007)
            {
                // The connection is cleared before the dialog appears, so StartCamlQueryBuilder
                // cannot publish it even while the warning is open.
                ConnectionExplorer.ClearConnection();
                // If a warning is already showing, the connection is still cleared but no second
                // dialog opens.
                if (!isPopupOpened)
                {
                    isPopupOpened = true;
                    await DialogManager.ShowModalPopup(new ConfirmDialogViewModel("Warning", $"Connection cannot be selected as SharePoint 2007", "OK", DialogButtons.OK), this);
                    isPopupOpened = false;
                }
            }
            else
                return;
        }
        #endregion + ConnectionSelected
        #endregion + Public

        #endregion + Methods
    }
}
