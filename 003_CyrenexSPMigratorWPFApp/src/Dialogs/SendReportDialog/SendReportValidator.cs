/*
 * Requires the report dialog's name, email, issue summary and remarks to be filled in, and checks
 * the email's format.
 */
using FluentValidation;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.SendReportDialog
{
    public class SendReportValidator : AbstractValidator<SendReportDialogViewModel>
    {
        public SendReportValidator()
        {
            RuleFor(model => model.Name).NotNull().NotEmpty();

            RuleFor(model => model.Email).NotNull().NotEmpty();
            // A separate chain keeps this message on the format check only.
            RuleFor(model => model.Email).EmailAddress().WithMessage("Email is Not Valid");

            RuleFor(model => model.IssueSummary).NotNull().NotEmpty();

            RuleFor(model => model.Remarks).NotNull().NotEmpty();
        }
    }
}
