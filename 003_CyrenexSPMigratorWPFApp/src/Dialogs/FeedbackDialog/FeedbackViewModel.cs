/*
 * Backs the feedback form. Name and Description hold the user's text, and SendFeedback puts them
 * into an email template along with version and license details. It then mails the result without
 * blocking the calling thread. IsBusy and ErrorMessage report progress and failure back to the
 * view through property-change notifications. A successful send calls Close, which publishes an
 * empty CloseFeedbackMessage through the injected event aggregator for any subscriber to act on.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.SKModels;
using System;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.FeedbackDialog
{
    public class FeedbackViewModel : PropertyChangedBase
    {
        #region Public properties

        private bool isBusy;

        /// <summary>
        /// Set to true for the whole send and reset in SendFeedback's finally block, so it returns
        /// to false on success, on failure and on an exception.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        private string errorMessage;

        /// <summary>
        /// Starts empty, receives a user-facing message when sending fails, and is cleared again by
        /// Close.
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; NotifyOfPropertyChange(() => ErrorMessage); }
        }

        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        private string description;

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        #endregion


        #region Private properties

        /// <summary>
        /// Injected through the constructor and used only by Close to publish the close message.
        /// </summary>
        private IEventAggregator EventAggregator { get; set; }

        #endregion


        public FeedbackViewModel(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            ErrorMessage = string.Empty;
        }


        public async Task SendFeedback()
        {
            // If either field is null or empty, the method does nothing: no email, no busy state
            // and no error message.
            if (!string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Description))
            {
                try
                {
                    IsBusy = true;

                    // The helper is disposed when this block exits, including after the awaited
                    // send and on the early return below.
                    using (EmailHelper helper = new EmailHelper())
                    {
                        string feedbackTemplate = helper.GetEmailTemplate(EmailTemplateFor.Feedback);

                        feedbackTemplate = feedbackTemplate.Replace("{Version}", SKConstant.CurrentVersion.ToString());

                        string activationKey;
                        string licenseType;

                        if (MigratorClientContext.Current.LicenseInfo != null)
                        {
                            activationKey = MigratorClientContext.Current.LicenseInfo.LicenseKey;
                            licenseType = MigratorClientContext.Current.LicenseInfo.IsTrial ? "Trial" : "Purchased";
                        }
                        else
                        {
                            // Without license info, both the activation key and the license type
                            // placeholders receive the same not-activated text.
                            activationKey = licenseType = "User not yet activated the license";
                        }

                        feedbackTemplate = feedbackTemplate.Replace("{ActivationKey}", activationKey);
                        feedbackTemplate = feedbackTemplate.Replace("{LicenseType}", licenseType);
                        feedbackTemplate = feedbackTemplate.Replace("{Name}", Name);
                        feedbackTemplate = feedbackTemplate.Replace("{Feedback}", Description);
                        feedbackTemplate = feedbackTemplate.Replace("{Header}", "FEEDBACK");
                        feedbackTemplate = feedbackTemplate.Replace("{TemplateColor}", "#2d842d");
                        // Replaces every literal #FFFFFF left anywhere in the template with the
                        // same green, not only a placeholder.
                        feedbackTemplate = feedbackTemplate.Replace("#FFFFFF", "#2d842d");

                        // Send email

                        bool isEmailSent = await Task.Run(() => helper.SendEmail(Constant.Email.Subject.Feedback, feedbackTemplate, SKConstant.cyrenexMigratorAlias, SKConstant.cyrenexSupportAlias + ";" + SKConstant.cyrenexSalesAlias));

                        // The result comes from SendEmail run through Task.Run on a thread-pool
                        // thread, addressed to the support and sales aliases joined by a
                        // semicolon. The await resumes on the captured context before this check.
                        if (isEmailSent == true)
                        {
                            // Close Cusotm dialog view
                            this.Close();
                        }
                        else
                        {
                            ErrorMessage = "Oops! Problem in sending your feedback";
                            // Returning here still runs the finally block, so IsBusy is reset and
                            // the dialog stays open with the error shown.
                            return;

                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage = "Error occurred while sending feedback";
                    // Exceptions from loading the template or sending are logged and not rethrown,
                    // so the caller never sees them.
                    MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        public void Close()
        {
            // PublishOnBackgroundThread delivers the message to subscribers off the calling
            // thread, so handlers that touch UI must marshal that work themselves.
            EventAggregator.PublishOnBackgroundThread(new CloseFeedbackMessage());
            // Cleared after publishing so no earlier error remains on this view model.
            ErrorMessage = string.Empty;
        }
    }

    /// <summary>
    /// Empty marker type; its arrival through the event aggregator is the only information it
    /// carries.
    /// </summary>
    public class CloseFeedbackMessage
    {
    }

}
