/*
 * Validates the connection fields of a CommonBrowserAuthDialogViewModel: the site URL must be
 * present and parse as an absolute URI, and a user name and password are required only when the
 * authentication type is CREDENTIALS.
 */
using FluentValidation;
using Cyrenex.SPMigrator.SKModels;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    public class AddConnectionValidator : AbstractValidator<CommonBrowserAuthDialogViewModel>
    {
        public AddConnectionValidator()
        {
            RuleFor(p => p.SiteUrl).NotNull().NotEmpty();
            // This is a separate rule from the one above, so an empty URL fails both and reports
            // both messages.
            RuleFor(p => p.SiteUrl).Must(IsValidUrl).WithMessage("Invalid Site Url");
            RuleFor(p => p.UserName).NotNull().NotEmpty().When(p => p.AuthenticationType == AuthenticationType.CREDENTIALS);
            RuleFor(p => p.Password).NotNull().NotEmpty().When(p => p.AuthenticationType == AuthenticationType.CREDENTIALS);
        }

        private bool IsValidUrl(string url)
        {
            return !string.IsNullOrEmpty(url) &&
                Uri.TryCreate(url, UriKind.Absolute, out _);
        }
    }
}
