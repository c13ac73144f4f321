/*
 * Collects a reporter's name, email, issue summary and remarks, checks them with
 * SendReportValidator, and mails a filled-in report template. Validation stays silent until
 * SendReport first runs; after that, Error and the indexer re-run the validator on each query.
 * SendReport stops on invalid input; otherwise it sends on a worker thread while IsBusy is raised,
 * then continues the dialog or leaves it open with ErrorMessage set.
 */
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using FluentValidation.Results;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.SendReportDialog
{
    /// <summary>
    /// Sends an issue report to the product's support and sales mailboxes: who reports it (Name,
    /// Email), the issue and remarks. Fields are checked by SendReportValidator (IDataErrorInfo)
    /// once the user first tries to send; the dialog closes with Ok when the mail went out.
    /// </summary>
    public class SendReportDialogViewModel : MetroDialogViewModel, IDataErrorInfo
    {
        private readonly SendReportValidator validator = new SendReportValidator();
        /// <summary>
        /// False until the first send attempt; while false, SelfValidate returns null and the form
        /// shows no errors.
        /// </summary>
        private bool isDirty;
        private string name;
        private string email;
        private string issueSummary;
        private string remarks;
        private string errorMessage;

        public string Name
        {
            get { return name; }
            set { name = value; NotifyOfPropertyChange(() => Name); }
        }

        public string Email
        {
            get { return email; }
            set { email = value; NotifyOfPropertyChange(() => Email); }
        }

        public string IssueSummary
        {
            get { return issueSummary; }
            set { issueSummary = value; NotifyOfPropertyChange(() => IssueSummary); }
        }

        public string Remarks
        {
            get { return remarks; }
            set { remarks = value; NotifyOfPropertyChange(() => Remarks); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; NotifyOfPropertyChange(() => ErrorMessage); }
        }

        public string Error
        {
            get
            {
                // All current errors joined with commas, or empty when the fields are valid or
                // before the first send.
                var results = SelfValidate();
                return results != null && results.Errors.Any() ? string.Join(",", results.Errors.Select(p => p.ErrorMessage)) : string.Empty;
            }
        }

        public string this[string columnName]
        {
            get
            {
                var results = SelfValidate();
                // Matches the bound property name case-insensitively and shows only its first
                // error; an empty string means no error.
                var item = results?.Errors.FirstOrDefault(x => string.Equals(x.PropertyName, columnName, StringComparison.OrdinalIgnoreCase));
                return item?.ErrorMessage ?? string.Empty;
            }
        }

        public async Task SendReport()
        {
            isDirty = true;
            // An empty property name raises change for every property, so bindings re-read the
            // indexer now that isDirty is set.
            NotifyOfPropertyChange(string.Empty);
            // Invalid input returns before IsBusy is set.
            if (!validator.Validate(this).IsValid)
                return;

            try
            {
                IsBusy = true;
                // Template loading and mail sending run off the UI thread, and the helper is
                // disposed inside the task.
                bool isEmailSent = await System.Threading.Tasks.Task.Run(() =>
                {
                    using (var helper = new EmailHelper())
                    {
                        // With no license info, both the key and the license type read the
                        // not-activated text; otherwise the type is Trial or Purchased. A null
                        // field passed to Replace removes its placeholder.
                        var body = helper.GetEmailTemplate(EmailTemplateFor.SendReport)
                            .Replace("{Version}", SKConstant.CurrentVersion.ToString())
                            .Replace("{ActivationKey}", MigratorClientContext.Current.LicenseInfo?.LicenseKey ?? "User not yet activated the license")
                            .Replace("{LicenseType}", MigratorClientContext.Current.LicenseInfo == null ? "User not yet activated the license" : MigratorClientContext.Current.LicenseInfo.IsTrial ? "Trial" : "Purchased")
                            .Replace("{Name}", Name)
                            .Replace("{Email}", Email)
                            .Replace("{IssueSummary}", IssueSummary)
                            .Replace("{Remarks}", Remarks)
                            .Replace("{Header}", "ISSUE REPORT")
                            .Replace("{TemplateColor}", "#c0392b");
                        // The subject is the fixed report prefix plus the issue summary; the
                        // support and sales aliases are passed as one ';'-joined string.
                        return helper.SendEmail(Constant.Email.Subject.SendReport + ": " + IssueSummary, body,
                            SKConstant.cyrenexMigratorAlias, SKConstant.cyrenexSupportAlias + ";" + SKConstant.cyrenexSalesAlias, Email);
                    }
                });

                // A false result keeps the dialog open with a message, so the user can send again.
                if (isEmailSent)
                    Continue();
                else
                    ErrorMessage = "Oops! Problem in sending your report";
            }
            catch (Exception ex)
            {
                // Any exception from the template or the send is logged and shown as a general
                // message.
                ErrorMessage = "Error occurred while sending the report";
                MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private ValidationResult SelfValidate()
        {
            return isDirty ? validator.Validate(this) : null;
        }
    }
}
