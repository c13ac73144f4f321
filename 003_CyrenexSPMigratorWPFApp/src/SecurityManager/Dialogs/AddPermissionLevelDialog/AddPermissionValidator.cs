/*
 * Validation rules for the add-permission-level dialog.
 */
using FluentValidation;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.AddPermissionLevelDialog
{
    public class AddPermissionValidator : AbstractValidator<AddPermissionLevelDialogViewModel>
    {
        public AddPermissionValidator()
        {
            // The name is required: a null or empty value fails.
            RuleFor(p => p.Name).NotNull().NotEmpty();
        }
    }
}
