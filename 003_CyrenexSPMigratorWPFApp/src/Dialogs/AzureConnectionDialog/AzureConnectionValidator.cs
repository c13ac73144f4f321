/*
 * Declares FluentValidation rules for the Azure connection dialog's view model, so validation
 * fails when the account name or the account key is null or empty.
 */
#region Using directives

using FluentValidation;

#endregion Using directives

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AzureConnectionDialog
{
    public class AzureConnectionValidator : AbstractValidator<AzureConnectionDialogViewModel>
    {
        public AzureConnectionValidator()
        {
            RuleFor(p => p.AccountName)
                .NotNull()
                .NotEmpty();
            // The key rule is separate from the name rule, so one validation run can report both
            // failures.
            RuleFor(p => p.AccountKey)
                .NotNull()
                .NotEmpty();
        }
    }
}
