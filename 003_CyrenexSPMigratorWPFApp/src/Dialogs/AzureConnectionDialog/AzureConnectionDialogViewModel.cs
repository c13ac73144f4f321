/*
 * Collects an Azure storage account name and key, and reports field errors through IDataErrorInfo
 * only after Connect has been pressed. The constructor fills both fields from the manager's stored
 * connection. Connect switches validation on, refreshes every binding and stops on invalid input.
 * Otherwise it trims, saves and proceeds with the account. A failing save is logged, shown in
 * ErrorMessage, and the popup stays open.
 */
#region Using directives

using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;
using FluentValidation.Results;
using System;
using System.ComponentModel;
using System.Linq;

#endregion Using directives

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AzureConnectionDialog
{
    /// <summary>
    /// Asks for the Azure storage account (name and access key) migrations are staged through in
    /// turbo mode; Connect saves it through the Azure connection manager and ends the popup with
    /// the connection as its data. An account saved before fills the form.
    /// </summary>
    public class AzureConnectionDialogViewModel : DialogBase, IDataErrorInfo
    {
        /// <summary>
        /// One validator instance serves both the per-field indexer and the check in Connect.
        /// </summary>
        private readonly AzureConnectionValidator validator = new AzureConnectionValidator();
        private readonly IAzureConnectionManager azureConnectionManager;
        /// <summary>
        /// Stays false until Connect is first pressed, so an empty form opens without field errors;
        /// nothing in this class sets it back.
        /// </summary>
        private bool isDirty;
        private string accountName;
        private string accountKey;
        private string errorMessage;

        public AzureConnectionDialogViewModel(IAzureConnectionManager azureConnectionManager)
        {
            this.azureConnectionManager = azureConnectionManager;
            PopupTitle = "Azure Storage Connection";
            // A null manager or no stored account leaves both fields null.
            var saved = azureConnectionManager?.GetConnection();
            AccountName = saved?.AccountName;
            AccountKey = saved?.AccountKey;
        }

        public string AccountName
        {
            get => accountName;
            set { accountName = value; NotifyOfPropertyChange(() => AccountName); }
        }

        public string AccountKey
        {
            get => accountKey;
            set { accountKey = value; NotifyOfPropertyChange(() => AccountKey); }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set { errorMessage = value; NotifyOfPropertyChange(() => ErrorMessage); }
        }

        public string Error
        {
            get
            {
                var results = SelfValidate();
                // Joins every failed rule's message with commas, so two failures give
                // "first,second"; before Connect, or with no failures, the result is empty.
                return results != null && results.Errors.Any() ? string.Join(",", results.Errors.Select(p => p.ErrorMessage)) : string.Empty;
            }
        }

        public string this[string columnName]
        {
            get
            {
                var results = SelfValidate();
                // The property name is matched with case ignored, so a request for "accountname"
                // still finds an AccountName error; only the first error per field is shown.
                var item = results?.Errors.FirstOrDefault(x => string.Equals(x.PropertyName, columnName, StringComparison.OrdinalIgnoreCase));
                return item?.ErrorMessage ?? string.Empty;
            }
        }

        private ValidationResult SelfValidate() => isDirty ? validator.Validate(this) : null;

        /// <summary>Saves the account when both fields are filled; the popup ends with it.</summary>
        public void Connect()
        {
            isDirty = true;
            // An empty property name tells WPF that every property changed, so each bound field
            // queries the indexer again and now shows its errors.
            NotifyOfPropertyChange(string.Empty);
            // Invalid input leaves the popup open with the field errors just shown.
            if (!validator.Validate(this).IsValid)
                return;
            try
            {
                // Leading and trailing spaces are removed from the saved values only; the form
                // fields keep what was typed.
                var connection = new AzureConnection { AccountName = AccountName.Trim(), AccountKey = AccountKey.Trim() };
                azureConnectionManager.SaveConnection(connection);
                // Proceed is reached only after SaveConnection returns, so a failed save never
                // ends the popup.
                Proceed(connection);
            }
            catch (Exception ex)
            {
                // With no MigrationConfig or logger, the exception is only shown in ErrorMessage
                // and not logged.
                MigrationConfig?.Logger?.LogException(ex);
                ErrorMessage = "Unable to save the Azure connection: " + ex.Message;
            }
        }
    }
}
