/*
 * Validates the add-connection dialog's view model with FluentValidation. The site URL must be
 * present and must parse as an absolute URI, while user name and password are required only for
 * Credentials authentication.
 */
using FluentValidation;
using Cyrenex.SPMigrator.SKModels;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    public class AddConnectionValidator : AbstractValidator<AddConnectionDialogViewModel>
    {
        public AddConnectionValidator()
        {
            RuleFor(p => p.SiteUrl).NotNull().NotEmpty();
            RuleFor(p => p.SiteUrl).Must(IsValidUrl).WithMessage("Invalid Site Url");
            // ApplyConditionTo.AllValidators makes the Credentials check guard both NotNull and
            // NotEmpty, so other authentication types skip every credential rule.
            RuleFor(p => p.UserName).NotNull().NotEmpty().When(p => p.AuthenticationType == AuthenticationType.Credentials, ApplyConditionTo.AllValidators);
            RuleFor(p => p.Password).NotNull().NotEmpty().When(p => p.AuthenticationType == AuthenticationType.Credentials, ApplyConditionTo.AllValidators);
        }

        private bool IsValidUrl(string url)
        {
            return !string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out _);
        }
    }
}
